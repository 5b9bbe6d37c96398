// The tests call the program's internal classes (the settings stores, the server connection).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("EasyConfConnect.Tests")]

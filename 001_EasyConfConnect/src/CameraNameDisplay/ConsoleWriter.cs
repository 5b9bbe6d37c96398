/*
 * Sends console and error output both to daily log files in the application-data folder and to the
 * original console streams. ConsoleWriter is a singleton whose private constructor runs when
 * Instance is first read; Init exists only so that read can be triggered. OwnStreamWriter echoes
 * each line to OriginalOut before writing it to its file.
 */
using System;
using System.IO;
using System.Linq;

namespace CameraNameDisplay
{
    /// <summary>
    /// Only the two overridden WriteLine overloads are echoed; Write calls reach only the file.
    /// </summary>
    public class OwnStreamWriter : StreamWriter{
        public TextWriter OriginalOut = null;
        public OwnStreamWriter(string path, bool append) : base(path, append){}
        public override void WriteLine(string value)
        {
            if(OriginalOut!=null)OriginalOut.WriteLine(value);
            base.WriteLine(value);
        }

        public override void WriteLine(string format, params object[] arg)
        {
            if (OriginalOut != null) 
                OriginalOut.WriteLine(format, arg);
            base.WriteLine(format, arg);
        }
    }
    public class ConsoleWriter
    {
        public void Init()
        {
            //a dummy init, just to init the instance
        }
        StreamWriter errSW = null;
        StreamWriter conSW = null;
        private ConsoleWriter() 
        {
            SetupStreamWriters();
        }
        public static ConsoleWriter Instance
        {
            get => instance;
        }       

        private static readonly ConsoleWriter instance = new ConsoleWriter();

        private void CheckLogs(int number=5)
        {
            try
            {
                var dir = new DirectoryInfo(Environment.CurrentDirectory);
                var files = dir.GetFiles("log_*.txt").OrderBy(f => f.LastWriteTime).ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    if (i > number)
                        File.Delete(files[i].FullName);
                }
            }
            catch(Exception)
            {
                Console.WriteLine("Error deleting logs. Maybe next time, not so important.");
            }
        }
        private void SetupStreamWriters()
        {
            try
            {
                // The name is built from year, month and day joined without separators or padding.
                var consoleLog = "log_console_" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + ".txt";
                var errorLog = "log_error_" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + ".txt";
                var myDefaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var summer = myDefaultFolder + "/NORRIRA";
                if (!Directory.Exists(summer))
                    Directory.CreateDirectory(summer);
                consoleLog = summer + "/" + consoleLog;
                errorLog = summer + "/" + errorLog;
                if (!File.Exists(consoleLog))
                    conSW = new OwnStreamWriter(consoleLog, false);
                else conSW = new OwnStreamWriter(consoleLog, true);
                if (!File.Exists(errorLog))
                    errSW = new OwnStreamWriter(errorLog, false);
                else
                    errSW = new OwnStreamWriter(errorLog, true);
                // AutoFlush makes each line reach the file at once, so output is kept even if the
                // process ends abruptly.
                conSW.AutoFlush = true;
                errSW.AutoFlush = true;
                ((OwnStreamWriter)conSW).OriginalOut = Console.Out;
                ((OwnStreamWriter)errSW).OriginalOut = Console.Error;
                // OriginalOut is read from Console.Out before Console.Out is replaced; in the
                // reverse order the writer would echo into itself.
                Console.SetOut(conSW);
                Console.SetError(errSW);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}

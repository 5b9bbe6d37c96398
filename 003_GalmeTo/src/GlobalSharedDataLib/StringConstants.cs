namespace GlobalSharedDataLib
{
    /// <summary>
    /// The touch keyboard a text dialog starts when it is touched and ends when it closes: its
    /// path under Program Files (x86) and its process name.
    /// </summary>
    public static class StringConstants
    {
        public const string ApplicationFullName = @"Common Files\microsoft shared\ink\TabTip32.exe";
        public const string ApplicationPartialPath = "TabTip32";
    }
}

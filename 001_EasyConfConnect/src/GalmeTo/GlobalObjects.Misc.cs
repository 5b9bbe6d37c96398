namespace GalmeTo
{
    public static partial class GlobalObjects
    {
        /// <summary>
        /// This presenter's settings; ServerConnection2 names itself to the video server by its Name.
        /// </summary>
        public static SettingsRC CurrentController = new SettingsRC();
    }
}

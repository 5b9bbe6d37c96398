namespace GalmeTo
{
    /// <summary>
    /// The stored part of a template layout that every layout kind shares: its identity, size,
    /// background and role. It travels as XML, so every public field is written under its name.
    /// </summary>
    [Serializable]
    public class ClassTemplateLayoutBase
    {
        public long TemplateID;
        public string TemplateName = string.Empty;
        /// <summary>
        /// The roles of the layout as words, e.g. "easyconf-connect-start portrait".
        /// </summary>
        public string TemplateProperties = string.Empty;
        /// <summary>
        /// The layout whose icons and images this one adds to its own; 0 for none.
        /// </summary>
        public long ReferenceTemplateId;
        public int Width = 1920;
        public int Height = 1080;
        public int BackgroundColor = Color.Black.ToArgb();

        public byte[] IconImage;
        public byte[] IconImageHash;

        public void Dispose()
        {
        }
    }
}

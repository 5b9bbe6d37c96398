using System;
using System.Collections.Generic;
using GalmeTo;

namespace GlobalSharedDataLib.GalmeTo.Models
{
    /// <summary>
    /// One language of the interface texts: its entries, and the language that fills the entries it
    /// leaves empty.
    /// </summary>
    [Serializable]
    public class LanguageClass
    {
        public string LanguageName = "";
        public string ReferenceLanguageName = "";
        /// <summary>
        /// True for the language the texts were written in.
        /// </summary>
        public bool IsOriginalLanguage;
        public List<LanguageEntry> languageEntries = new List<LanguageEntry>();

        [Serializable]
        public class LanguageEntry : LanguageEntry2
        {
        }
    }
}

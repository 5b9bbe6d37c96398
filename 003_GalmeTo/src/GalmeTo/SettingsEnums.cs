using System;
using System.Reflection;

namespace GalmeTo
{
    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum GraphicsType
    {
        None
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum StartEffect
    {
        FadeIn
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumDefaultSEcretMode
    {
        Off
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumExcelImportMode
    {
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumDicentisMode
    {
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumMMuserMode
    {
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumPreferredDecoder
    {
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum VideoSourceType
    {
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumPrecompiledVideo
    {
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum VideoSource
    {
    }

    [Serializable()]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum EnumSonyType
    {
        Son_RVID_100s
    }
}

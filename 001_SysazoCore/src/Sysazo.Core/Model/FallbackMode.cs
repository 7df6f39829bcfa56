using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// Which content of a site may be shown in another language when it is not translated (stored as tinyint).
    /// </summary>
    [Flags]
    public enum FallbackMode : byte
    {
        None = 0,
        LanguageContent = 1,
        LanguageContainer = 2,
        LanguageBinary = 4
    }
}

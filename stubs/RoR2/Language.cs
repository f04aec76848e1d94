// Stand-in for RoR2 (absent here): Language, token lookup: the strings that LanguageAPI added for the current language, else the token itself.
using System;
using System.Globalization;

namespace RoR2
{
    public partial class Language
    {
        public static Language currentLanguage { get; private set; } = new Language("en");

        public readonly string name;
        public Language(string name) { this.name = name; }

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);
        public static string GetString(string token, string language) => GetString(token);

        public string GetLocalizedStringByToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return string.Empty;
            return R2API.LanguageAPI.StandInTryGet(token, out string value) ? value : token;
        }
    }
}

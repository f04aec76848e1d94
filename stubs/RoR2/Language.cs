// Stand-in for RoR2 (absent here): Language, token lookup: the strings that LanguageAPI added for the current language, else the token itself.
using System;
using System.Globalization;

namespace RoR2
{
    public partial class Language
    {
        public static Language currentLanguage { get; private set; } = new Language("en");
        public static string currentLanguageName => currentLanguage.name;
        public static event Action onCurrentLanguageChanged;

        public readonly string name;
        public Language(string name) { this.name = name; }

        public static void SetCurrentLanguage(string languageName)
        {
            currentLanguage = new Language(languageName);
            onCurrentLanguageChanged?.Invoke();
        }

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);
        public static string GetString(string token, string language) => GetString(token);
        public static string GetStringFormatted(string token, params object[] args)
        {
            string format = GetString(token);
            try { return string.Format(CultureInfo.InvariantCulture, format, args); }
            catch (FormatException) { return format; }
        }
        public static bool IsTokenInvalid(string token) => !R2API.LanguageAPI.StandInTryGet(token, out _);

        public string GetLocalizedStringByToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return string.Empty;
            return R2API.LanguageAPI.StandInTryGet(token, out string value) ? value : token;
        }
        public string GetLocalizedFormattedStringByToken(string token, params object[] args) => GetStringFormatted(token, args);
        public bool TokenIsRegistered(string token) => R2API.LanguageAPI.StandInTryGet(token, out _);
    }
}

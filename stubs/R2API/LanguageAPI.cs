// Stand-in for R2API (absent here): language tokens added by the plug-in, read back by the game's Language.
using System.Collections.Generic;

namespace R2API
{
    public static partial class LanguageAPI
    {
        private static readonly Dictionary<string, string> generic = new Dictionary<string, string>();
        private static readonly Dictionary<string, Dictionary<string, string>> byLanguage = new Dictionary<string, Dictionary<string, string>>();

        public static void Add(string key, string value) => generic[key] = value;

        public static void Add(string key, string value, string language)
        {
            if (!byLanguage.TryGetValue(language, out var tokens)) byLanguage[language] = tokens = new Dictionary<string, string>();
            tokens[key] = value;
        }

        // For RoR2.Language.GetString: a token added for no language in particular, else its English text.
        public static bool StandInTryGet(string token, out string value)
        {
            if (token != null && generic.TryGetValue(token, out value)) return true;
            value = null;
            return token != null && byLanguage.TryGetValue("en", out var english) && english.TryGetValue(token, out value);
        }
    }
}

// Stand-in for I2.Loc.LocalizationManager (I2 Localization by Inter Illusion, not available here): the terms and their
// translations come from one CSV file, Localization.csv beside the running program (AppContext.BaseDirectory), read at
// first use. Header `Term,<Language>,...`; a language column may carry its code as `English [en]`, else the code is the
// usual one for the name (English en, Spanish es, ...) or the name's first two letters. The first language is current
// at start. GetTermTranslation gives the current language's text, null for a missing term (or an empty cell). A change of
// CurrentLanguage raises OnLocalizeEvent (I2's localize event). EngineLoop.Reset (a fresh process) brings back the first
// language and drops the event's handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public const string kFileName = "Localization.csv";

        private static readonly Dictionary<string, string> s_knownCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "English", "en" }, { "Spanish", "es" }, { "French", "fr" }, { "German", "de" }, { "Italian", "it" },
            { "Portuguese", "pt" }, { "Russian", "ru" }, { "Japanese", "ja" }, { "Korean", "ko" }, { "Chinese", "zh" },
            { "Chinese (Simplified)", "zh-CN" }, { "Chinese (Traditional)", "zh-TW" }, { "Dutch", "nl" }, { "Polish", "pl" },
            { "Turkish", "tr" }, { "Swedish", "sv" }, { "Arabic", "ar" }, { "Hindi", "hi" },
        };

        private static bool s_loaded;
        private static List<string> s_languages = new List<string>();
        private static List<string> s_codes = new List<string>();
        /// <summary>Term -> one text per language (same order as the languages).</summary>
        private static Dictionary<string, string[]> s_terms = new Dictionary<string, string[]>();
        private static int s_current;

        public delegate void OnLocalizeCallback();

        /// <summary>Raised when the current language changes, after it has changed.</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterHooks()
        {
            EngineLoop.AddResetHook(delegate
            {
                s_current = 0;
                OnLocalizeEvent = null;
            });
        }

        public static string CurrentLanguage
        {
            get
            {
                Load();
                return s_current < s_languages.Count ? s_languages[s_current] : "English";
            }
            // This stub only changes the in-memory language index, unlike I2, which also stores
            // the chosen language in PlayerPrefs so that it is restored at the next start.
            set
            {
                Load();
                int index = FindLanguage(value, true);
                if (index >= 0 && index != s_current)
                {
                    s_current = index;
                    if (OnLocalizeEvent != null)
                    {
                        OnLocalizeEvent();
                    }
                }
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                Load();
                return s_current < s_codes.Count ? s_codes[s_current] : "en";
            }
        }

        /// <summary>
        /// SkipDisabled is ignored, and every language column of the CSV is returned. In I2,
        /// passing true leaves out languages that are marked disabled.
        /// </summary>
        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            Load();
            return new List<string>(s_languages);
        }

        /// <summary>
        /// Initialize and SkipDisabled are ignored in this stub, so every loaded language counts.
        /// In I2, they initialize the manager when needed and skip disabled languages.
        /// </summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            Load();
            return FindLanguage(Language, AllowDiscartingRegion) >= 0;
        }

        public static string GetTermTranslation(string Term)
        {
            Load();
            string[] texts;
            if (Term == null || !s_terms.TryGetValue(Term, out texts) || s_current >= texts.Length)
            {
                return null;
            }
            string text = texts[s_current];
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>Host: reads the terms from another CSV file instead (the current language goes back to the first).</summary>
        public static void HostLoadCsv(string path)
        {
            s_loaded = true;
            s_languages = new List<string>();
            s_codes = new List<string>();
            s_terms = new Dictionary<string, string[]>();
            s_current = 0;
            if (!File.Exists(path))
            {
                Debug.LogWarning("Localization file not found: " + path);
                return;
            }
            List<List<string>> rows = ParseCsv(File.ReadAllText(path));
            if (rows.Count == 0)
            {
                return;
            }
            List<string> header = rows[0];
            for (int c = 1; c < header.Count; c++)
            {
                string name = header[c].Trim();
                string code = null;
                int open = name.LastIndexOf('[');
                if (open > 0 && name.EndsWith("]"))
                {
                    code = name.Substring(open + 1, name.Length - open - 2).Trim();
                    name = name.Substring(0, open).Trim();
                }
                if (code == null && !s_knownCodes.TryGetValue(name, out code))
                {
                    code = name.Length >= 2 ? name.Substring(0, 2).ToLowerInvariant() : name.ToLowerInvariant();
                }
                s_languages.Add(name);
                s_codes.Add(code);
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                {
                    continue;
                }
                string[] texts = new string[s_languages.Count];
                for (int c = 0; c < texts.Length; c++)
                {
                    texts[c] = c + 1 < row.Count ? row[c + 1] : null;
                }
                s_terms[row[0]] = texts;
            }
        }

        private static void Load()
        {
            if (!s_loaded)
            {
                HostLoadCsv(Path.Combine(AppContext.BaseDirectory, kFileName));
            }
        }

        private static int FindLanguage(string language, bool allowDiscardingRegion)
        {
            if (string.IsNullOrEmpty(language))
            {
                return -1;
            }
            for (int i = 0; i < s_languages.Count; i++)
            {
                if (string.Equals(s_languages[i], language, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(s_codes[i], language, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            if (allowDiscardingRegion)
            {
                string bare = WithoutRegion(language);
                for (int i = 0; i < s_languages.Count; i++)
                {
                    if (string.Equals(WithoutRegion(s_languages[i]), bare, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>"English (Canada)" -> "English".</summary>
        private static string WithoutRegion(string language)
        {
            int open = language.IndexOf('(');
            return open > 0 ? language.Substring(0, open).Trim() : language.Trim();
        }

        /// <summary>RFC 4180 rows: commas, quoted fields with "" for a quote and line breaks inside quotes.</summary>
        private static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            bool any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(ch);
                    }
                }
                else if (ch == '"')
                {
                    quoted = true;
                    any = true;
                }
                else if (ch == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    any = true;
                }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    if (any || field.Length > 0)
                    {
                        row.Add(field.ToString());
                        rows.Add(row);
                    }
                    row = new List<string>();
                    field.Clear();
                    any = false;
                }
                else
                {
                    field.Append(ch);
                    any = true;
                }
            }
            if (any || field.Length > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}

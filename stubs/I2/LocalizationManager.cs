// Stand-in for I2 Localization's LocalizationManager (terms and English texts from Resources/Localization/I2Terms.json), written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static Dictionary<string, string> terms;
        private static List<string> termOrder;
        private static readonly object gate = new object();

        // The term's English text, or null when the term has no text.
        public static string GetTermTranslation(string Term, bool FixForRTL = true)
        {
            // This stub ignores FixForRTL and the current language, returning the file's one text;
            // I2 looks up the current language's text and, with FixForRTL, fixes right-to-left
            // scripts.
            Load();
            return Term != null && terms.TryGetValue(Term, out var text) && !string.IsNullOrEmpty(text) ? text : null;
        }

        // The term's English text, or the term itself when it has none.
        public static string GetTranslationOrTerm(string Term, bool FixForRTL = true) => GetTermTranslation(Term, FixForRTL) ?? Term;

        public static List<string> GetTermsList()
        {
            Load();
            return new List<string>(termOrder);
        }

        private static void Load()
        {
            lock (gate)
            {
                if (terms != null) return;
                var loaded = new Dictionary<string, string>();
                var loadedOrder = new List<string>();
                string file = TermsFile.Find();
                if (file != null)
                {
                    using (var doc = JsonDocument.Parse(File.ReadAllText(file).TrimStart('\uFEFF'), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                    {
                        foreach (var p in doc.RootElement.EnumerateObject())
                        {
                            if (!loaded.ContainsKey(p.Name)) loadedOrder.Add(p.Name);
                            loaded[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : null;
                        }
                    }
                }
                termOrder = loadedOrder;
                terms = loaded;
            }
        }
    }

    internal static class TermsFile
    {
        private const string RelativePath = "Localization/I2Terms.json";

        // The Resources folder: $GAME_RESOURCES, else the first src/Assets/Resources found upward from the program's folder or the working folder.
        internal static string Find()
        {
            string root = Environment.GetEnvironmentVariable("GAME_RESOURCES");
            if (string.IsNullOrEmpty(root)) root = SearchUp(AppContext.BaseDirectory) ?? SearchUp(Directory.GetCurrentDirectory());
            if (root == null) return null;
            string file = Path.Combine(root, RelativePath);
            return File.Exists(file) ? file : null;
        }

        private static string SearchUp(string start)
        {
            for (var dir = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "src", "Assets", "Resources");
                if (Directory.Exists(candidate)) return candidate;
            }
            return null;
        }
    }
}

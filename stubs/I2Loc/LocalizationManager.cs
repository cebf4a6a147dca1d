// Stand-in for I2 Localization (I2.Loc): the current language and the translations table read from Resources/I2Languages.csv.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace I2.Loc
{
    // The table: first row "Key,<code>,<code>..."; then one row per key, one translation per language.
    // The first language column is the starting language. Fields may be quoted ("a, b" with "" for a quote).
    public static class LocalizationManager
    {
        const string TablePath = "I2Languages";
        static List<string> codes;
        static Dictionary<string, string[]> terms;
        static string current;

        static LocalizationManager()
        {
            EngineLoop.OnReset += () => { codes = null; terms = null; current = null; };
        }

        // Setting a code that is not one of the table's languages (null, "") leaves the language as it was.
        public static string CurrentLanguageCode
        {
            get { Load(); return current; }
            set { Load(); if (value != null && codes.Contains(value)) current = value; }
        }

        // Every table language is enabled and a plain code, so the two flags change nothing.
        public static List<string> GetAllLanguagesCode(bool includeRegions, bool onlyEnabled)
        {
            Load();
            return new List<string>(codes);
        }

        // No editor here: the game is always playing.
        public static bool IsPlaying() => true;

        // The translation of key in the current language; the key itself when the table has none.
        internal static string Translate(string key)
        {
            Load();
            int column = codes.IndexOf(current);
            if (key != null && terms.TryGetValue(key, out var row) && column >= 0 && column < row.Length && row[column] != "")
                return row[column];
            return key;
        }

        static void Load()
        {
            if (codes != null) return;
            codes = new List<string>();
            terms = new Dictionary<string, string[]>();
            var asset = Resources.Load<TextAsset>(TablePath);
            if (asset == null) { Debug.LogWarning($"I2Loc: Resources/{TablePath} not found"); return; }
            var rows = ParseCsv(asset.text);
            if (rows.Count == 0) return;
            for (int i = 1; i < rows[0].Count; i++) codes.Add(rows[0][i].Trim());
            for (int r = 1; r < rows.Count; r++)
                if (rows[r].Count > 0 && rows[r][0] != "") terms[rows[r][0]] = rows[r].GetRange(1, rows[r].Count - 1).ToArray();
            current = codes.Count > 0 ? codes[0] : null;
        }

        static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    if (row.Count > 1 || row[0] != "") rows.Add(row);
                    row = new List<string>();
                }
                else field.Append(c);
            }
            row.Add(field.ToString());
            if (row.Count > 1 || row[0] != "") rows.Add(row);
            return rows;
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string key) => LocalizationManager.Translate(key);
    }
}

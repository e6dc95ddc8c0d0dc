using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.TextCore.Text;
using UnityEngine.UIElements;
using TextElement = UnityEngine.UIElements.TextElement;

namespace Teeth
{
    /// <summary>
    /// Статическое API локализации.
    /// </summary>
    public static class Loc
    {
        // Одна таблица на всех: колонка = язык, первая колонка = ключ (ru).
        private const string TablePath = "Localization/strings";

        /// <summary>
        /// Order matters: an unknown id falls back to index 0, so the first entry is the default
        /// language, and the index is also stored as the column number.
        /// </summary>
        public static readonly (string Id, string Native, string Culture)[] Languages =
        {
            ("ru", "Русский",   "ru-RU"),
            ("en", "English",   "en-US"),
            ("es", "Español",   "es-ES"),
            ("de", "Deutsch",   "de-DE"),
            ("zh", "简体中文",   "zh-CN"),
        };

        /// <summary>
        /// Текущий язык; при первом обращении берётся из настроек.
        /// </summary>
        public static string Lang
        {
            get
            {
                // The first read initialises from settings. Init always sets s_Lang to a listed
                // id, so this runs only once until the language changes.
                if (s_Lang == null) Init(GameSettings.Language);
                return s_Lang;
            }
        }

        public static bool IsRussian => Lang == "ru";

        private static string s_Lang;
        private static Dictionary<string, string> s_Map;
        private static int s_Column = -1;
        private static FontAsset s_Cjk;   // CJK-шрифт: создаётся из системного шрифта

        // Исходный текст элементов: повторный Apply переводит с оригинала.
        private static readonly ConditionalWeakTable<TextElement, string> s_Source
            = new ConditionalWeakTable<TextElement, string>();
        private static readonly ConditionalWeakTable<VisualElement, string> s_Tooltip
            = new ConditionalWeakTable<VisualElement, string>();

        public static event Action Changed;

        // Кандидаты — только системные имена Win/Mac/Linux.
        private static readonly string[] k_CjkFonts =
        {
            "Microsoft YaHei", "Microsoft YaHei UI", "SimHei",
            "PingFang SC", "Noto Sans CJK SC", "Noto Sans SC", "SimSun",
        };
        private static readonly List<FontAsset> s_Patched = new List<FontAsset>();

        /// <summary>
        /// Перевод русской строки. В ru — identity (ни поиска, ни аллокации). Непереведённый ключ
        /// отдаётся по-русски.
        /// </summary>
        public static string T(string ru)
        {
            // In ru the input comes back as is, so the table is never loaded for Russian.
            if (string.IsNullOrEmpty(ru) || IsRussian) return ru;
            Load();
            return s_Map.TryGetValue(ru, out string v) && !string.IsNullOrEmpty(v) ? v : ru;
        }

        /// <summary>Перевод с контекстом: ключ «context|ru», иначе — как T(ru).</summary>
        public static string T(string ru, string context)
        {
            if (string.IsNullOrEmpty(ru) || IsRussian) return ru;
            Load();
            // The lookup key is "context|ru". If that key is missing or empty, the plain T(ru)
            // lookup is used, which may still fall back to the Russian text.
            return s_Map.TryGetValue(context + "|" + ru, out string v) && !string.IsNullOrEmpty(v) ? v : T(ru);
        }

        /// <summary>
        /// Перевод строки-шаблона и форматирование по текущей культуре.
        /// </summary>
        public static string F(string ruFormat, params object[] args)
        {
            // If the translated template has bad placeholders, the Russian template is formatted
            // instead. A FormatException from the Russian template itself is not caught.
            try { return string.Format(CultureInfo.CurrentCulture, T(ruFormat), args); }
            // Ошибка формата в переводе — форматируется исходный шаблон.
            catch (FormatException) { return string.Format(CultureInfo.CurrentCulture, ruFormat, args); }
        }

        /// <summary>
        /// The setting is saved before Init, and Changed fires last, so listeners already see the
        /// new Lang and culture.
        /// </summary>
        public static void SetLanguage(string id)
        {
            GameSettings.Language = id;
            GameSettings.Save();
            Init(id);
            Changed?.Invoke();
        }

        /// <summary>
        /// Код языка по системному языку ОС; неизвестный — en.
        /// </summary>
        public static string SystemLanguage()
        {
            switch (Application.systemLanguage)
            {
                case UnityEngine.SystemLanguage.Russian: case UnityEngine.SystemLanguage.Ukrainian: case UnityEngine.SystemLanguage.Belarusian: return "ru";
                case UnityEngine.SystemLanguage.Spanish:                                return "es";
                case UnityEngine.SystemLanguage.German:                                 return "de";
                case UnityEngine.SystemLanguage.Chinese: case UnityEngine.SystemLanguage.ChineseSimplified:
                case UnityEngine.SystemLanguage.ChineseTraditional:                     return "zh";
                default:                                                    return "en";
            }
        }

        private static void Init(string id)
        {
            // An id that is null or not in the list selects Languages[0].
            int i = Array.FindIndex(Languages, l => l.Id == id);
            if (i < 0) i = 0;
            s_Lang = Languages[i].Id;
            s_Column = i;
            // Dropping the map makes the next T call reload the table for the new language's
            // column.
            s_Map = null;                                   // колонка перегружается лениво
            // Культура форматирования — по языку.
            try { CultureInfo.CurrentCulture = new CultureInfo(Languages[i].Culture); }
            catch (CultureNotFoundException) { }
            // Called on every switch, so the CJK fallback is added for zh and removed for any
            // other language.
            UpdateCjkFont();
        }

        /// <summary>
        /// Ленивая загрузка колонки текущего языка. Нет файла или колонки
        /// языка — identity (ключ = ru).
        /// </summary>
        private static void Load()
        {
            if (s_Map != null) return;
            s_Map = new Dictionary<string, string>();
            TextAsset table = Resources.Load<TextAsset>(TablePath);
            if (table == null) return;
            // The first non-empty row is the header, and later rows are entries. Blank lines are
            // skipped, so they can appear anywhere.
            string[] lines = table.text.Split('\n');
            int col = -1;
            for (int r = 0; r < lines.Length; r++)
            {
                string row = lines[r].TrimEnd('\r');
                if (row.Length == 0) continue;
                string[] f = row.Split('\t');
                if (col < 0)
                {
                    // The column is found by matching the language id in the header, not by the
                    // position in Languages. Without a matching header cell the map stays empty
                    // and every string passes through.
                    col = Array.IndexOf(f, s_Lang);
                    if (col < 0) return;                    // неизвестный язык — identity
                    continue;
                }
                if (f.Length <= col) continue;              // короткая строка — пропуск
                // Column 0 is the Russian key, and each cell is unescaped separately.
                string key = Unescape(f[0]), val = Unescape(f[col]);
                // Empty keys and empty translations are skipped, so T falls back to Russian. If a
                // key appears twice, the later row wins.
                if (key.Length > 0 && val.Length > 0) s_Map[key] = val;
            }
        }

        private static string Unescape(string s)
        {
            // Only the two-character sequences \n and \t are turned into a newline and a tab.
            return s.IndexOf('\\') < 0 ? s : s.Replace("\\n", "\n").Replace("\\t", "\t");
        }

        /// <summary>
        /// Перевести TextElement'ы и подсказки поддерева. Исходный текст кэшируется,
        /// поэтому повторный вызов при смене языка переводит с оригинала.
        /// </summary>
        public static void Apply(VisualElement root)
        {
            if (root == null) return;
            // Repeated for zh because font assets loaded since the last call also need the
            // fallback. Already patched assets are skipped.
            if (Lang == "zh") UpdateCjkFont();
            root.Query<TextElement>().ForEach(e =>
            {
                // The text is cached on first sight, so after a language switch the element is
                // translated from its original Russian, not from an earlier translation.
                if (!s_Source.TryGetValue(e, out string src)) s_Source.Add(e, src = e.text);
                if (!string.IsNullOrEmpty(src)) e.text = T(src);
            });
            root.Query<VisualElement>().ForEach(e =>
            {
                // An element with no tooltip that was never cached is skipped. Once cached, its
                // tooltip is retranslated on every Apply.
                if (string.IsNullOrEmpty(e.tooltip) && !s_Tooltip.TryGetValue(e, out _)) return;
                if (!s_Tooltip.TryGetValue(e, out string src)) s_Tooltip.Add(e, src = e.tooltip);
                e.tooltip = T(src);
            });
        }

        /// <summary>
        /// Для zh подключает системный CJK-шрифт фоллбэком ко всем FontAsset (кроме Liberation);
        /// для других языков — снимает его.
        /// </summary>
        private static void UpdateCjkFont()
        {
            bool zh = s_Lang == "zh";
            if (zh && s_Cjk == null)
            {
                var installed = new HashSet<string>(Font.GetOSInstalledFontNames());
                foreach (string name in k_CjkFonts)
                {
                    if (!installed.Contains(name)) continue;
                    // The first installed candidate that yields an asset wins, and the order of
                    // k_CjkFonts is the preference order.
                    s_Cjk = FontAsset.CreateFontAsset(name, "Regular", 90);
                    if (s_Cjk != null) break;
                }
                // Removing the handler before adding it keeps it registered at most once.
                Application.quitting -= RemoveCjk;
                Application.quitting += RemoveCjk;
            }
            // With no system CJK font nothing was ever patched, so there is nothing to add or
            // remove.
            if (s_Cjk == null) return;                      // нет системного CJK-шрифта

            if (!zh) { RemoveCjk(); return; }
            foreach (FontAsset f in Resources.FindObjectsOfTypeAll<FontAsset>())
            {
                // The CJK asset is never added as its own fallback, and assets whose names start
                // with "Liberation" are left untouched.
                if (f == s_Cjk || f.name.StartsWith("Liberation")) continue;
                if (f.fallbackFontAssetTable == null)
                    f.fallbackFontAssetTable = new List<FontAsset>();
                if (!f.fallbackFontAssetTable.Contains(s_Cjk))
                {
                    f.fallbackFontAssetTable.Add(s_Cjk);
                    // Only assets patched here are recorded, so RemoveCjk never strips a fallback
                    // that an asset already had.
                    s_Patched.Add(f);
                }
            }
        }

        private static void RemoveCjk()
        {
            // Снять CJK-фоллбэк со всех пропатченных FontAsset.
            foreach (FontAsset f in s_Patched)
                if (f != null) f.fallbackFontAssetTable?.Remove(s_Cjk);
            // Clearing the list lets a later switch back to zh patch every asset again.
            s_Patched.Clear();
        }
    }
}

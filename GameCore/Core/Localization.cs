/*
 * Translates strings by looking them up in per-language tables parsed from CSV text assets.
 * LocalizationUtil builds one LanguageDict per localization asset plus a Simplified Chinese entry,
 * and picks the language from PlayerPrefs or the system language. Each table parses its CSV on
 * first lookup. Localize tries a key prefixed with the calling source file's name before the bare
 * id and falls back to the input text. Setting language clears both caches and raises
 * onChangeLanguage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;
using UnityEngine;

namespace GameCore
{
    public class LanguageDict
    {
        Dictionary<string, string> _dict;

        public string language { get; private set; }

        public LanguageDict(string language)
        {
            this.language = language;
        }

        Dictionary<string, string> dict => _dict ??= Load();

        /// <summary>
        /// The id and value headers are required, and category is optional. Literal \n sequences
        /// become newlines. For example, category Shop with id buy is stored under both buy and
        /// Shop/buy.
        /// </summary>
        Dictionary<string, string> Load()
        {
            try
            {
                var textAsset = Util.assetManager.Localization?.Get(language);
                var name = textAsset.name;
                var table = CsvTable.Parse(textAsset.text);
                var idIndex = table.GetHeaderIndex("id");
                var valueIndex = table.GetHeaderIndex("value");
                var categoryIndex = table.GetHeaderIndex("category");
                if (idIndex == -1 || valueIndex == -1)
                {
                    Debug.LogError("Localization file '" + name + "' should have header 'id' and 'value', headers:" +
                                   table.GetHeaders().JoinStrings());
                    // A null result leaves _dict null, so dict calls Load again on the next
                    // lookup.
                    return null;
                }

                var list = new Dictionary<string, string>();
                foreach (var row in table.GetRows())
                {
                    var id = row.Elem(idIndex)?.Replace("\\n", "\n");
                    var value = row.Elem(valueIndex)?.Replace("\\n", "\n");
                    var category = row.Elem(categoryIndex)?.Replace("\\n", "\n");
                    var fullId = !string.IsNullOrEmpty(category) ? category + "/" + id : id;
                    // Bare ids are shared across categories, so the later row wins there, while
                    // category/id keys stay distinct.
                    list[id] = value;
                    list[fullId] = value;
                }

                return list;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return null;
        }

        public string Get(string key)
        {
            return dict?.TryGetValue(key);
        }

        public bool TryGet(string key, out string value)
        {
            if (dict == null)
            {
                value = null;
                return false;
            }
            return dict.TryGetValue(key, out value);
        }

        public void Set(string key, string value)
        {
            // Creates the table without calling Load, so a dict that received entries through Set
            // never loads its CSV afterwards.
            _dict ??= new();
            _dict[key] = value;
        }
    }

    public static class LocalizationUtil
    {
        /// <summary>
        /// Falls back to the default language's table when the stored language has none; it is null
        /// when neither exists.
        /// </summary>
        static LanguageDict languageDict => _languageDict ??= allDict?.TryGetValue(language) ?? allDict?.TryGetValue(defaultLanguage);
        static LanguageDict _languageDict;
        public static readonly AgsAction<string> onChangeLanguage = new();

        static string _language;

        public static string language
        {
            get => _language ??= PlayerPrefs.GetString("language", defaultLanguage);
            set
            {
                _language = value;
                // Clearing both caches makes the next lookup rebuild allDict with fresh
                // LanguageDicts, which reparse their CSV.
                _languageDict = null;
                _allDict = null;
                PlayerPrefs.SetString("language", value);
                onChangeLanguage?.Invoke(value);
            }
        }

        public static bool isChinese =>
            language == SystemLanguage.ChineseSimplified.ToString() ||
            language == SystemLanguage.ChineseTraditional.ToString();

        /// <summary>
        /// Uses the system language if a table exists for it, and English otherwise.
        /// </summary>
        static string defaultLanguage =>
            allDict.ContainsKey(Application.systemLanguage.ToString())
                ? Application.systemLanguage.ToString()
                : SystemLanguage.English.ToString();

        public static IEnumerable<string> languages => allDict?.Keys;

        static Dictionary<string, LanguageDict> _allDict;

        static Dictionary<string, LanguageDict> allDict
        {
            get
            {
                if (_allDict != null)
                    return _allDict;
                _allDict = new();

                {
                    var lang = SystemLanguage.ChineseSimplified.ToString();
                    _allDict[lang] = new(lang);
                    // Gives this language its own display name; a localization asset with the same
                    // name replaces this entry in the next step.
                    _allDict[lang].Set(lang, "简体中文");
                }

                Util.assetManager.Localization?.GetAll()?.Select(x => new LanguageDict(x.name)).Foreach(x =>
                {
                    _allDict[x.language] = x;
                });

                return _allDict;
            }
        }

        /// <summary>
        /// Memoises the file-name/id key for each (caller path, id) pair.
        /// </summary>
        static Dictionary<(string, string), string> keyCacheDict = new();

        /// <summary>
        /// Passing null explicitly overrides CallerFilePath, so only the bare id lookup runs.
        /// </summary>
        public static string Localize(string str) => str.Localize(null, null);

        /// <summary>
        /// The compiler fills category with the caller's source path. For example, a call from
        /// BuyPanel.cs with id Buy first looks up BuyPanel/Buy, then Buy.
        /// </summary>
        public static string Localize(this string str, string id = null, [CallerFilePath] string category = null)
        {
            if (languageDict == null)
                return str;
            id ??= str;
            if (id == null)
                return str;
            string r = null;
            // 先用带分类前缀的 key 查找，否则直接用 id 查
            if (category != null)
            {
                var key = keyCacheDict.TryGetValue((category, id)) ??
                          (keyCacheDict[(category, id)] = Path.GetFileNameWithoutExtension(category) + "/" + id);
                languageDict.TryGet(key, out r);
            }

            r ??= languageDict.TryGet(id, out r) ? r : null;
            // Missing, empty or whitespace-only translations all fall back to the original text.
            return string.IsNullOrWhiteSpace(r) ? str : r;
        }
    }
}

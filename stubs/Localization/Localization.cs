// Stand-in for Unity Localization (locales, string tables, localized strings): data read from files shipped with the game.
//
// Data files, under <AppContext.BaseDirectory>/Resources/Localization/ (src/Resources/Localization/ in the repository):
//   Locales.json            [{"code":"ru","name":"Русский"},{"code":"en","name":"English"}]   the first locale is selected at start
//   <Table>/<code>.json     {"Some.Key":"text", ...}                                           one flat object per table and locale
// Everything is read lazily on first use and read again after Engine.Reset. Initialization completes at once
// (Failed, with the exception, when Locales.json is missing or invalid). A serialized LocalizedString is
// {"table":"UI","entry":"Some.Key"} in asset files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        public LocaleIdentifier(string code) { Code = code ?? ""; }
        public string Code { get; }
        public bool Equals(LocaleIdentifier other) => string.Equals(Code ?? "", other.Code ?? "", StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => (Code ?? "").ToLowerInvariant().GetHashCode();
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Equals(b);
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => !a.Equals(b);
        public override string ToString() => Code ?? "";
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get; set; }

        public static Locale CreateLocale(LocaleIdentifier identifier, string localeName = null)
        {
            var locale = CreateInstance<Locale>();
            locale.Identifier = identifier;
            locale.LocaleName = localeName ?? identifier.Code;
            locale.name = $"{locale.LocaleName} ({identifier.Code})";
            return locale;
        }

        public override string ToString() => name;
    }

    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] private string table;
        [SerializeField] private string entry;
        [NonSerialized] private ChangeHandler _handlers;

        public LocalizedString() { }

        public bool IsEmpty => string.IsNullOrEmpty(table) || string.IsNullOrEmpty(entry);

        // Subscribing raises the handler at once with the current text; all handlers are raised again on a locale change.
        public event ChangeHandler StringChanged
        {
            add
            {
                if (value == null) return;
                if (_handlers == null) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                _handlers += value;
                value(GetLocalizedString());
            }
            remove
            {
                if (_handlers == null) return;
                _handlers -= value;
                if (_handlers == null) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        /// <summary>
        /// The stored text is returned as it is, with no arguments and no Smart Format processing,
        /// which the real LocalizedString can apply.
        /// </summary>
        public string GetLocalizedString() => IsEmpty ? "" : LocalizationSettings.StringDatabase.GetLocalizedString(table, entry);
        private void OnLocaleChanged(Locale locale) => _handlers?.Invoke(GetLocalizedString());
        public override string ToString() => $"{table}/{entry}";
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        private static LocalizationSettings s_Instance;
        private static LocalesProvider s_Locales;
        private static Exception s_InitError;
        private static Locale s_Selected;
        private static LocalizedStringDatabase s_StringDatabase;

        public static event Action<Locale> SelectedLocaleChanged;

        internal static string DataRoot => Path.Combine(AppContext.BaseDirectory, "Resources", "Localization");

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Engine.Resetting += () =>
        {
            s_Locales = null; s_InitError = null; s_Selected = null; s_StringDatabase = null;
            SelectedLocaleChanged = null;
        };

        public static LocalizationSettings Instance => s_Instance ??= new LocalizationSettings();
        public static LocalizedStringDatabase StringDatabase => s_StringDatabase ??= new LocalizedStringDatabase();

        public static LocalesProvider AvailableLocales
        {
            get
            {
                if (s_Locales != null) return s_Locales;
                s_Locales = new LocalesProvider();
                try
                {
                    var path = Path.Combine(DataRoot, "Locales.json");
                    foreach (var item in JArray.Parse(File.ReadAllText(path)))
                        s_Locales.AddLocale(Locale.CreateLocale(new LocaleIdentifier((string)item["code"]), (string)item["name"]));
                    if (s_Locales.Locales.Count == 0) throw new InvalidDataException($"No locale in {path}");
                }
                catch (Exception e) { s_InitError = e; }
                return s_Locales;
            }
        }

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get { _ = AvailableLocales; return new AsyncOperationHandle<LocalizationSettings>(Instance, s_InitError); }
        }

        public static Locale SelectedLocale
        {
            get => s_Selected != null ? s_Selected : s_Selected = AvailableLocales.Locales.FirstOrDefault();
            set
            {
                if (value == SelectedLocale) return;
                s_Selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
        public void AddLocale(Locale locale) { if (locale != null && !Locales.Contains(locale)) Locales.Add(locale); }
        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l != null && l.Identifier == id);
        public Locale GetLocale(string code) => string.IsNullOrEmpty(code) ? null : GetLocale(new LocaleIdentifier(code));
    }

    /// <summary>Tables are loaded from Localization/&lt;Table&gt;/&lt;code&gt;.json and cached per locale.</summary>
    public abstract class LocalizedDatabase<TTable, TEntry>
        where TTable : DetailedLocalizationTable<TEntry>, new()
        where TEntry : TableEntry
    {
        private readonly Dictionary<(string, string), (TTable, Exception)> _tables = new Dictionary<(string, string), (TTable, Exception)>();

        public AsyncOperationHandle<TTable> GetTableAsync(TableReference tableReference, Locale locale = null)
        {
            var (table, error) = Load(tableReference.TableCollectionName, locale);
            return new AsyncOperationHandle<TTable>(table, error);
        }

        public TTable GetTable(TableReference tableReference, Locale locale = null) => Load(tableReference.TableCollectionName, locale).Item1;

        private (TTable, Exception) Load(string name, Locale locale)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            if (locale == null) return (null, new InvalidOperationException("No locale is selected."));
            var key = (name ?? "", locale.Identifier.Code);
            if (_tables.TryGetValue(key, out var cached)) return cached;
            try
            {
                var path = Path.Combine(LocalizationSettings.DataRoot, name ?? "", locale.Identifier.Code + ".json");
                var table = new TTable();
                var entries = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
                if (entries != null) foreach (var pair in entries) table.AddEntry(pair.Key, pair.Value);
                return _tables[key] = (table, null);
            }
            catch (Exception e) { return _tables[key] = (null, e); }
        }
    }

    /// <summary>
    /// When the table or entry is missing, this stub gives the entry key, while the real database
    /// by default gives a "No translation found" message.
    /// </summary>
    public class LocalizedStringDatabase : LocalizedDatabase<StringTable, StringTableEntry>
    {
        // Text of the entry for the given (or selected) locale; the key itself when the table or entry is missing.
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null)
            => GetTable(tableReference, locale)?.GetEntry(tableEntryReference.Key)?.Value ?? tableEntryReference.Key;
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        /// <summary>
        /// Only a table name is kept; the real TableReference can also refer to a table collection
        /// by its GUID.
        /// </summary>
        public string TableCollectionName { get; private set; }
        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };
        public override string ToString() => TableCollectionName ?? "";
    }

    public struct TableEntryReference
    {
        /// <summary>
        /// Only a string key is kept; the real TableEntryReference can also hold a numeric key id.
        /// </summary>
        public string Key { get; private set; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
        public override string ToString() => Key ?? "";
    }

    public class TableEntry
    {
    }

    public abstract class LocalizationTable
    {
    }

    public abstract class DetailedLocalizationTable<TEntry> : LocalizationTable where TEntry : TableEntry
    {
        private readonly Dictionary<string, TEntry> _entries = new Dictionary<string, TEntry>();
        public TEntry GetEntry(string key) => key != null && _entries.TryGetValue(key, out var e) ? e : null;
        protected abstract TEntry CreateEntry(string key, string localized);

        public TEntry AddEntry(string key, string localized)
        {
            var entry = CreateEntry(key, localized);
            return _entries[key] = entry;
        }
    }

    public class StringTable : DetailedLocalizationTable<StringTableEntry>
    {
        protected override StringTableEntry CreateEntry(string key, string localized) => new StringTableEntry { Value = localized };
    }

    public class StringTableEntry : TableEntry
    {
        public string Value { get; set; }
    }
}

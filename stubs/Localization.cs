// Stand-in for Unity Localization with its ResourceManagement and Addressables parts, which can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;

        public string Code { get; }
    }

    public sealed class Locale : ScriptableObject
    {
        public string LocaleName;
        public LocaleIdentifier Identifier;

        public static Locale CreateLocale(string code)
        {
            var locale = CreateInstance<Locale>();
            locale.name = code;
            locale.Identifier = new LocaleIdentifier(code);
            return locale;
        }
    }

    public sealed class LocalizedString
    {
        public string TableReference;
        public TableEntryReference TableEntryReference;

        public LocalizedString(string tableReference, long keyId)
        {
            TableReference = tableReference;
            TableEntryReference = new TableEntryReference {KeyId = keyId};
        }

        public string GetLocalizedString()
        {
            var table = Settings.LocalizationSettings.StringDatabase.GetTableAsync(TableReference, Settings.LocalizationSettings.SelectedLocale).Result;
            return table?.GetEntry(TableEntryReference.KeyId)?.Value;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableEntryReference
    {
        public long KeyId;
    }

    public class LocalizationTable : ScriptableObject
    {
        public SharedTableData SharedData;
        public LocaleIdentifier LocaleIdentifier;
    }

    public sealed class SharedTableData : ScriptableObject
    {
        public string TableCollectionName;
    }

    public sealed class StringTableEntry
    {
        public string Value;
    }

    public sealed class StringTable : LocalizationTable
    {
        private Dictionary<long, StringTableEntry> entries = new Dictionary<long, StringTableEntry>();

        internal override void Copied() => entries = entries.ToDictionary(item => item.Key, item => new StringTableEntry {Value = item.Value.Value});

        public StringTableEntry GetEntry(long keyId) => entries.TryGetValue(keyId, out var entry) ? entry : null;

        public StringTableEntry AddEntry(long keyId, string localized) => entries[keyId] = new StringTableEntry {Value = localized};
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface ITableProvider
    {
        AsyncOperationHandle<TTable> ProvideTableAsync<TTable>(string tableCollectionName, Locale locale) where TTable : LocalizationTable;
    }

    public sealed class LocalesProvider
    {
        public readonly List<Locale> Locales = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier identifier) => Locales.FirstOrDefault(locale => locale.Identifier.Equals(identifier));

        public void AddLocale(Locale locale) => Locales.Add(locale);
    }

    public sealed class LocalizedStringDatabase
    {
        // The game's own tables: only this database's loading finds them.
        internal readonly List<StringTable> Tables = new List<StringTable>();

        public ITableProvider TableProvider;

        public AsyncOperationHandle<StringTable> GetTableAsync(string tableReference, Locale locale)
        {
            var handle = TableProvider?.ProvideTableAsync<StringTable>(tableReference, locale) ?? default;
            if (handle.IsValid())
            {
                return handle;
            }
            // The table of the asked locale where the game has one, else that of another (its fallback).
            var table = Tables.Where(item => item != null && item.SharedData.TableCollectionName == tableReference)
                .OrderBy(item => item.LocaleIdentifier.Equals(locale.Identifier) ? 0 : 1).FirstOrDefault();
            return Addressables.ResourceManager.CreateCompletedOperation(table, table == null ? "No table " + tableReference : null);
        }
    }

    public static class LocalizationSettings
    {
        private static Locale selected;

        /// <summary>
        /// This handle has always already succeeded, while Unity's initialization operation runs
        /// asynchronously and may still be in progress when read.
        /// </summary>
        public static AsyncOperationHandle InitializationOperation => new AsyncOperationHandle {Status = AsyncOperationStatus.Succeeded};
        public static LocalesProvider AvailableLocales { get; private set; } = new LocalesProvider();
        public static LocalizedStringDatabase StringDatabase { get; private set; } = new LocalizedStringDatabase();

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => selected;
            set
            {
                if (selected == value)
                {
                    return;
                }
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        internal static void Reset()
        {
            selected = null;
            AvailableLocales = new LocalesProvider();
            StringDatabase = new LocalizedStringDatabase();
            SelectedLocaleChanged = null;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle
    {
        public AsyncOperationStatus Status;
    }

    public struct AsyncOperationHandle<T>
    {
        public AsyncOperationStatus Status;
        public T Result;

        /// <summary>
        /// Validity is taken from Status here, while Addressables treats a handle as valid while it
        /// refers to a live operation, whatever its status.
        /// </summary>
        public bool IsValid() => Status != AsyncOperationStatus.None;
    }
}

namespace UnityEngine.ResourceManagement
{
    public sealed class ResourceManager
    {
        public AsyncOperationHandle<T> CreateCompletedOperation<T>(T result, string errorMsg) =>
            new AsyncOperationHandle<T> {Result = result, Status = errorMsg == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed};
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager();
    }
}

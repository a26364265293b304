/*
 * Adds Russian as a selectable game language by cloning the game's English string tables and
 * overwriting their entries from embedded translation data. Awake reads that data, applies the
 * Harmony patches and starts Initialize. Initialize waits for the localisation system, builds the
 * Russian tables, installs a table provider that serves them for "ru", registers the language,
 * adds a Cyrillic fallback font and marks the plugin ready. Scene loads and the LocaleManager and
 * dropdown patches repeat the registration, because those objects can be rebuilt. The other
 * patches translate hard-coded texts and change cost, number and time formatting while "ru" is
 * selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace LegionRussian;

[BepInPlugin("online.draredex.legion.russian", "Русский перевод DrareDex", "1.0.0")]
public sealed class RussianLocalization : BaseUnityPlugin
{
    internal static RussianLocalization Instance;

    private ConfigEntry<string> selectedLanguage;
    private Dictionary<string, List<TranslationEntry>> translations;
    private Locale russian;
    private Language language;
    private TMP_FontAsset fallbackFont;
    private bool ready;

    internal static bool IsReady => Instance != null && Instance.ready;

    private void Awake()
    {
        Instance = this;
        // A failure here is only logged and ready stays false, so RegisterLanguage, the scene
        // handler and the text patches do nothing.
        try
        {
            // The stored code defaults to "ru", and OnLocaleChanged rewrites it whenever the
            // player picks a language.
            selectedLanguage = Config.Bind("Language", "Selected", "ru", "Выбранный язык игры.");
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LegionRussian.strings"))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("Данные перевода отсутствуют.");
                }
                translations = TranslationData.Read(stream);
            }
            new Harmony("online.draredex.legion.russian").PatchAll();
            SceneManager.sceneLoaded += OnSceneLoaded;
            StartCoroutine(Initialize());
        }
        catch (Exception error)
        {
            Logger.LogError("Не удалось загрузить русский перевод: " + error);
        }
    }

    private IEnumerator Initialize()
    {
        var operation = LocalizationSettings.InitializationOperation;
        // Tables can be requested only after the game's localisation settings finish initialising.
        yield return operation;
        if (operation.Status != AsyncOperationStatus.Succeeded)
        {
            Logger.LogError("Штатная локализация игры не загрузилась.");
            yield break;
        }
        var english = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("en"));
        if (english == null)
        {
            Logger.LogError("Исходный английский язык не найден.");
            yield break;
        }
        russian = Locale.CreateLocale("ru");
        russian.LocaleName = "Русский";
        // DontDestroyOnLoad keeps the created locale, tables and language alive across scene
        // loads.
        DontDestroyOnLoad(russian);

        var tables = new Dictionary<string, StringTable>(StringComparer.Ordinal);
        var applied = 0;
        var changed = 0;
        foreach (var item in translations)
        {
            var tableAsync = LocalizationSettings.StringDatabase.GetTableAsync(item.Key, english);
            yield return tableAsync;
            if (tableAsync.Status != AsyncOperationStatus.Succeeded || tableAsync.Result == null)
            {
                Logger.LogError("Не удалось загрузить таблицу " + item.Key + ".");
                // A table that fails to load stops setup before ready is set, so no Russian
                // language is registered at all.
                yield break;
            }
            // The table and its shared data are both cloned, so the Russian copy owns its own
            // objects and writing Russian values leaves the English table as it was.
            var table = Instantiate(tableAsync.Result);
            table.SharedData = Instantiate(tableAsync.Result.SharedData);
            table.name = item.Key + "_ru";
            table.LocaleIdentifier = russian.Identifier;
            DontDestroyOnLoad(table.SharedData);
            DontDestroyOnLoad(table);
            foreach (var entry in item.Value)
            {
                var value = table.GetEntry(entry.KeyId);
                // An entry is replaced only when the current English text still hashes to the
                // recorded source hash. Otherwise the clone keeps the English text and the entry
                // is counted as changed.
                if (value != null && entry.Matches(value.Value))
                {
                    value.Value = entry.Text;
                    applied++;
                }
                else
                {
                    changed++;
                }
            }
            tables.Add(item.Key, table);
        }
        var database = LocalizationSettings.StringDatabase;
        // The new provider wraps the existing one, and only "ru" requests for table names that
        // were translated are served from these clones.
        database.TableProvider = new RussianTableProvider(tables, database.TableProvider);
        LocalizationSettings.AvailableLocales.AddLocale(russian);
        language = ScriptableObject.CreateInstance<Language>();
        language.Locale = russian;
        language.DisplayName = "Русский";
        DontDestroyOnLoad(language);
        // Set before RegisterLanguage runs, because it checks the ready flag.
        ready = true;
        RegisterLanguage(LocaleManager.Instance);
        EnsureFont();
        MenuBanner.Install();
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        // If the configured code is not an available locale, Russian is selected instead.
        var selected = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier(selectedLanguage.Value)) ?? russian;
        LocalizationSettings.SelectedLocale = selected;
        RefreshText();
        Logger.LogInfo($"Русский перевод 1.0.0: {applied} строк. Проверенная сборка: 25985081.");
        if (changed > 0)
        {
            Logger.LogWarning($"Исходник изменился: {changed} строк сохранены на английском до обновления перевода.");
        }
    }

    /// <summary>
    /// Can be called repeatedly. The language is added only when no entry has code "ru", and the
    /// locale only when this exact object is absent. It is called from Initialize, on every scene
    /// load, and from the LocaleManager and LanguageDropdown patches.
    /// </summary>
    internal void RegisterLanguage(LocaleManager manager)
    {
        if (!ready || manager == null)
        {
            return;
        }
        if (!manager.Languages.Any(item => item.Locale.Identifier.Code == "ru"))
        {
            manager.Languages.Add(language);
        }
        if (!manager.Locales.Contains(russian))
        {
            manager.Locales.Add(russian);
        }
    }

    private void EnsureFont()
    {
        // The font asset is built only once, and later calls just make sure it is in the fallback
        // list.
        if (fallbackFont == null)
        {
            var fonts = Resources.FindObjectsOfTypeAll<Font>();
            // Search order: the first loaded font whose name starts with "fusion-pixel-", then
            // NotoSans-Medium, then LiberationSans, and finally Arial from the operating system at
            // size 32.
            var source = fonts.FirstOrDefault(item => item.name.StartsWith("fusion-pixel-", StringComparison.Ordinal))
                ?? fonts.FirstOrDefault(item => item.name == "NotoSans-Medium")
                ?? fonts.FirstOrDefault(item => item.name == "LiberationSans")
                ?? Font.CreateDynamicFontFromOSFont("Arial", 32);
            fallbackFont = TMP_FontAsset.CreateFontAsset(source);
            fallbackFont.name = "LegionRussianFont";
            fallbackFont.isMultiAtlasTexturesEnabled = true;
            // The Cyrillic alphabet and punctuation are added up front, and any characters the
            // source font lacks are logged.
            if (!fallbackFont.TryAddCharacters("АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдеёжзийклмнопрстуфхцчшщъыьэюя«»—–…№", out var missing))
            {
                Logger.LogWarning("В шрифте отсутствуют символы: " + missing);
            }
            DontDestroyOnLoad(fallbackFont);
        }
        // The check stops repeated calls from adding the same fallback twice.
        if (!TMP_Settings.fallbackFontAssets.Contains(fallbackFont))
        {
            TMP_Settings.fallbackFontAssets.Add(fallbackFont);
        }
    }

    /// <summary>
    /// A new scene can bring a new LocaleManager, menu and texts, so registration, font, banner and
    /// text refresh are all redone.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!ready)
        {
            return;
        }
        RegisterLanguage(LocaleManager.Instance);
        EnsureFont();
        MenuBanner.Install();
        RefreshText();
    }

    private void OnLocaleChanged(Locale locale)
    {
        // Saving the code means the next start selects the same language.
        selectedLanguage.Value = locale.Identifier.Code;
        RefreshText();
    }

    private static void RefreshText()
    {
        // OnEnable is found with AccessTools and invoked by reflection on each active replacer
        // that has a text box, which re-applies its string for the current locale.
        var refresh = AccessTools.Method(typeof(LocalizedStringReplacer), "OnEnable");
        foreach (var replacer in Resources.FindObjectsOfTypeAll<LocalizedStringReplacer>())
        {
            if (replacer.gameObject.scene.IsValid() && replacer.isActiveAndEnabled && replacer.TextBox != null)
            {
                refresh.Invoke(replacer, null);
            }
        }
        // Texts handled by the setter patch are then reassigned from their remembered English
        // values.
        StaticText.Refresh();
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }
}

internal sealed class RussianTableProvider : ITableProvider
{
    private readonly Dictionary<string, StringTable> tables;
    private readonly ITableProvider previous;

    internal RussianTableProvider(Dictionary<string, StringTable> tables, ITableProvider previous)
    {
        this.tables = tables;
        this.previous = previous;
    }

    public AsyncOperationHandle<TTable> ProvideTableAsync<TTable>(string tableCollectionName, Locale locale) where TTable : LocalizationTable
    {
        if (locale.Identifier.Code == "ru" && tables.TryGetValue(tableCollectionName, out var table))
        {
            return Addressables.ResourceManager.CreateCompletedOperation(table as TTable, null);
        }
        // A default handle makes the localization system load the game's own table.
        return previous != null ? previous.ProvideTableAsync<TTable>(tableCollectionName, locale) : default;
    }
}

[HarmonyPatch(typeof(LocaleManager), "Awake")]
internal static class LocaleManagerPatch
{
    /// <summary>
    /// Runs after each LocaleManager wakes, so its newly built lists include Russian.
    /// </summary>
    private static void Postfix(LocaleManager __instance)
    {
        if (RussianLocalization.Instance != null)
        {
            RussianLocalization.Instance.RegisterLanguage(__instance);
        }
    }
}

[HarmonyPatch(typeof(LanguageDropdown), "OnEnable")]
internal static class LanguageDropdownPatch
{
    /// <summary>
    /// As a prefix it registers before the dropdown's OnEnable, so the dropdown finds Russian in
    /// the manager.
    /// </summary>
    private static void Prefix()
    {
        if (RussianLocalization.Instance != null)
        {
            RussianLocalization.Instance.RegisterLanguage(LocaleManager.Instance);
        }
    }
}

/// <summary>
/// Intercepts every TMP_Text.text assignment. Known English phrases are swapped for Russian, and
/// the English value is remembered per text so that a language switch can apply it again.
/// </summary>
[HarmonyPatch(typeof(TMP_Text), nameof(TMP_Text.text), MethodType.Setter)]
internal static class StaticText
{
    private static readonly Dictionary<TMP_Text, string> originals = new Dictionary<TMP_Text, string>();
    private static readonly Dictionary<string, string> translations = new Dictionary<string, string>
    {
        {"Welcome to Legion Breaker!", "Добро пожаловать в Legion Breaker!"},
        {"Licensed Assets", "Лицензионные материалы"},
        {"Developed by", "Разработчик"},
        {"Unlimited", "Без ограничения"},
        {"UNLIMITED", "Без ограничения"},
        {"No Limit", "Без ограничения"}
    };

    internal static bool IsRussian => RussianLocalization.IsReady && LocalizationSettings.SelectedLocale.Identifier.Code == "ru";

    private static void Prefix(TMP_Text __instance, ref string value)
    {
        // A new value replaces what was remembered, so Refresh never puts back an older phrase.
        originals.Remove(__instance);
        if (value == null)
        {
            return;
        }
        // A whole-text match comes from the table above. Otherwise the two credit sentences are
        // replaced wherever they occur inside the text.
        if (!translations.TryGetValue(value, out var text))
        {
            text = value
                .Replace("With thanks to everyone in the Discord server for their feedback and support.", "Спасибо всем участникам сервера Discord за отзывы и поддержку.")
                .Replace("I couldn't have done it without you :)", "Без вас эта игра не появилась бы :)");
        }
        if (text == value)
        {
            return;
        }
        // The English value is kept even while another language is active. For example,
        // "Unlimited" is stored, and it becomes "Без ограничения" only under "ru", either now or
        // at a later Refresh.
        originals[__instance] = value;
        if (IsRussian)
        {
            value = text;
        }
    }

    internal static void Refresh()
    {
        // The loop works over an array copy, because assigning text re-enters Prefix and edits the
        // dictionary.
        foreach (var item in originals.ToArray())
        {
            // Unity's null check is true for destroyed components, and their entries are dropped.
            if (item.Key != null)
            {
                item.Key.text = item.Value;
            }
            else
            {
                originals.Remove(item.Key);
            }
        }
    }
}

[HarmonyPatch(typeof(UpgradeTextDisplay), "UpdateText")]
internal static class UpgradeCostFormatPatch
{
    /// <summary>
    /// The original format is saved in __state and restored by Postfix, so a swap such as "[COST]
    /// [CURRENCY]" to "[CURRENCY]: [COST]" lasts only for this UpdateText call.
    /// </summary>
    private static void Prefix(UpgradeTextDisplay __instance, out string __state)
    {
        __state = __instance.Format;
        if (StaticText.IsRussian && __state != null)
        {
            __instance.Format = __state
                .Replace("[COST] [CURRENCY]", "[CURRENCY]: [COST]")
                .Replace("[COST_ABB] [CURRENCY]", "[CURRENCY]: [COST_ABB]");
        }
    }

    private static void Postfix(UpgradeTextDisplay __instance, string __state)
    {
        __instance.Format = __state;
    }
}

[HarmonyPatch(typeof(LocalizedNumberHelper), "Format", new Type[] { typeof(float) })]
internal static class NumberFormatPatch
{
    private static void Postfix(ref string __result)
    {
        if (StaticText.IsRussian)
        {
            // Russian uses a decimal comma, so "1.5" becomes "1,5".
            __result = __result.Replace(".", ",");
        }
    }
}

[HarmonyPatch(typeof(GameTimer), "GetTimeAsString")]
internal static class TimeFormatPatch
{
    private static void Postfix(ref string __result)
    {
        if (StaticText.IsRussian)
        {
            // Minutes go first so that "m " is replaced before any "s":
            // "2m 5s" becomes "2 мин 5 с".
            __result = __result.Replace("m ", " мин ").Replace("s", " с");
        }
    }
}

// Stand-in for the game itself, its types and a little content, which can't be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public sealed class LocaleManager : MonoBehaviour
{
    public static LocaleManager Instance;
    public List<Language> Languages = new List<Language>();
    public List<Locale> Locales = new List<Locale>();

    private void Awake() => Instance = this;
}

public sealed class Language : ScriptableObject
{
    public Locale Locale;
    public string DisplayName;
}

public sealed class LanguageDropdown : MonoBehaviour
{
    public List<string> Options;

    private void OnEnable() => Options = LocaleManager.Instance.Languages.Select(item => item.DisplayName).ToList();
}

public sealed class LocalisedTextBox : MonoBehaviour
{
    public LocalizedString StringReference;
}

public sealed class LocalizedStringReplacer : MonoBehaviour
{
    public LocalisedTextBox TextBox;

    private void OnEnable() => GetComponent<TMP_Text>().text = TextBox.StringReference.GetLocalizedString();
}

public sealed class UpgradeTextDisplay : MonoBehaviour
{
    public string Format = "[COST_ABB] [CURRENCY]";
    public float Cost = 1500f;
    public string Currency = "Gold";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateText() => GetComponent<TMP_Text>().text = Format
        .Replace("[COST_ABB]", LocalizedNumberHelper.Format(Cost))
        .Replace("[COST]", Cost.ToString(CultureInfo.InvariantCulture))
        .Replace("[CURRENCY]", Currency);
}

public static class LocalizedNumberHelper
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Format(float value)
    {
        var unit = 0;
        for (; Math.Abs(value) >= 1000f && unit < 4; unit++) value /= 1000f;
        return value.ToString("0.#", CultureInfo.InvariantCulture) + new[] {"", "K", "M", "B", "T"}[unit];
    }
}

public sealed class GameTimer : MonoBehaviour
{
    public float Seconds = 125f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetTimeAsString() => $"{(int)Seconds / 60}m {(int)Seconds % 60}s";
}

public static class StandInGame
{
    // Sets up the game's localization, its kept objects and its two scenes, then loads "Menu".
    public static void Setup()
    {
        var english = Locale.CreateLocale("en");
        english.LocaleName = "English";
        LocalizationSettings.AvailableLocales.AddLocale(english);
        LocalizationSettings.SelectedLocale = english;
        AddTable("MainMenu", english, (101263495651328L, "Play"), (101263495651329L, "Settings"));
        AddTable("PauseMenu", english, (379770427662336L, "Resume"), (379770427662337L, "Quit to menu"));
        AddTable("Credits", english, (512000000000001L, "Music"));
        new Font {name = "NotoSans-Medium"};

        var manager = new GameObject("LocaleManager");
        Object.DontDestroyOnLoad(manager);
        var language = ScriptableObject.CreateInstance<Language>();
        language.Locale = english;
        language.DisplayName = "English";
        var localeManager = manager.AddComponent<LocaleManager>();
        localeManager.Languages.Add(language);
        localeManager.Locales.Add(english);

        SceneManager.scenes["Menu"] = () =>
        {
            AddButton("MainMenu", 101263495651328L);
            new GameObject("Developer", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().text = "Developed by";
            new GameObject("Upgrade", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(UpgradeTextDisplay));
            new GameObject("Timer", typeof(GameTimer));
        };
        SceneManager.scenes["Pause"] = () => AddButton("PauseMenu", 379770427662336L);
        SceneManager.LoadScene("Menu", LoadSceneMode.Single);
    }

    private static void AddTable(string name, Locale locale, params (long KeyId, string Text)[] entries)
    {
        var table = ScriptableObject.CreateInstance<StringTable>();
        table.name = name + "_" + locale.Identifier.Code;
        table.SharedData = ScriptableObject.CreateInstance<SharedTableData>();
        table.SharedData.TableCollectionName = name;
        table.LocaleIdentifier = locale.Identifier;
        foreach (var entry in entries) table.AddEntry(entry.KeyId, entry.Text);
        LocalizationSettings.StringDatabase.Tables.Add(table);
    }

    private static void AddButton(string table, long keyId)
    {
        var panel = new GameObject("Panel", typeof(RectTransform));
        var button = new GameObject("Button", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
        button.transform.SetParent(panel.transform, false);
        var rect = button.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(320f, 60f);
        rect.anchoredPosition = new Vector2(0f, -100f);
        button.GetComponent<Button>().targetGraphic = button.GetComponent<Image>();
        var label = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(LocalisedTextBox), typeof(LocalizedStringReplacer));
        label.transform.SetParent(button.transform, false);
        label.GetComponent<TMP_Text>().fontSize = 40f;
        label.GetComponent<LocalisedTextBox>().StringReference = new LocalizedString(table, keyId);
        label.GetComponent<LocalizedStringReplacer>().TextBox = label.GetComponent<LocalisedTextBox>();
    }
}

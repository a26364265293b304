/*
 * Xunit tests that run the plugin against a fresh copy of the game for each test. The constructor
 * deletes any saved config, redirects console output into a StringWriter and builds the game.
 * Dispose quits, which empties the static engine and localization state, and removes the plugin's
 * Harmony patches, which quitting does not touch. Load adds the plugin to a kept object, as the
 * host does; the tests then switch locale, load scenes and read back labels, log lines and the
 * config file. Parallel runs are turned off at assembly level because all of this state is static
 * and shared.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LegionRussian.Tests;

// Each test plays the host on a fresh stand-in game: the plugin is added as BepInEx's loader does.
public sealed class PluginTests : IDisposable
{
    /// <summary>
    /// Key ids of the "Play" and "Resume" entries that the game puts in its MainMenu and PauseMenu
    /// tables.
    /// </summary>
    private const long PlayKey = 101263495651328L;
    private const long ResumeKey = 379770427662336L;
    /// <summary>
    /// The BepInEx config stub builds this path from the base directory, "BepInEx/config" and the
    /// plugin's GUID plus ".cfg"; it is the same id that Dispose unpatches.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", "online.draredex.legion.russian.cfg");
    /// <summary>
    /// Collects everything written to the console, where the log source prints its lines and
    /// Application.OpenURL prints its links.
    /// </summary>
    private readonly StringWriter log = new StringWriter();

    public PluginTests()
    {
        // The config survives between tests, so a language choice saved by an earlier test would
        // otherwise be applied at the next Load.
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        Console.SetOut(log);
        StandInGame.Setup();
    }

    public void Dispose()
    {
        Application.Quit();
        new Harmony("online.draredex.legion.russian").UnpatchAll("online.draredex.legion.russian");
    }

    private static void Load()
    {
        // Kept, so that Single scene loads in a test leave the plugin alive.
        var loader = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(loader);
        loader.AddComponent<RussianLocalization>();
    }

    private static Locale Locale(string code) => LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier(code));

    private static void Pick(string code) => LocalizationSettings.SelectedLocale = Locale(code);

    /// <summary>
    /// Single throws unless exactly one label holds the key, so a lookup also checks that the
    /// button exists only once.
    /// </summary>
    private static string Label(long keyId) =>
        Resources.FindObjectsOfTypeAll<LocalisedTextBox>().Single(box => box.StringReference.TableEntryReference.KeyId == keyId).GetComponent<TMP_Text>().text;

    /// <summary>
    /// Table names are the collection name, an underscore and the locale code, for example
    /// "MainMenu_en".
    /// </summary>
    private static StringTable GameTable(string name) => Resources.FindObjectsOfTypeAll<StringTable>().Single(table => table.name == name);

    private static TMP_Text NewText(string value)
    {
        // Built outside a scene load, so its behaviours wake at once, and the text is assigned
        // after the component exists, as game code would do.
        var text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        text.text = value;
        return text;
    }

    [Fact]
    public void StartAppliesTheDataAndSelectsRussian()
    {
        Load();
        // The count of four matches the MainMenu and PauseMenu entries; Credits gets no Russian
        // text, as the next test shows.
        Assert.Contains("Русский перевод 1.0.0: 4 строк", log.ToString());
        Assert.DoesNotContain("[Warning", log.ToString());
        Assert.Equal("ru", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("Играть", Label(PlayKey));
    }

    [Fact]
    public void RussianTablesAreServedUnderRussianOnly()
    {
        Load();
        // Pause is built after Load, so its label is filled while Russian is already selected.
        SceneManager.LoadScene("Pause", LoadSceneMode.Additive);
        Assert.Equal("Продолжить", Label(ResumeKey));
        Pick("en");
        // Switching back to English rewrites a label that already exists.
        Assert.Equal("Resume", Label(ResumeKey));
        // Credits has no Russian text, so a Russian request for it returns the English "Music".
        Assert.Equal("Music", LocalizationSettings.StringDatabase.GetTableAsync("Credits", Locale("ru")).Result.GetEntry(512000000000001L).Value);
    }

    [Fact]
    public void RussianIsListedOnce()
    {
        Load();
        SceneManager.LoadScene("Menu", LoadSceneMode.Single);
        Assert.Single(LocaleManager.Instance.Languages, language => language.DisplayName == "Русский");
        Assert.Single(LocaleManager.Instance.Locales, locale => locale.Identifier.Code == "ru");
        // Added outside a scene load, this manager wakes at once and becomes
        // LocaleManager.Instance, and it too lists Russian once.
        var late = new GameObject("Late").AddComponent<LocaleManager>();
        Assert.Single(late.Languages, language => language.DisplayName == "Русский");
        late.Languages.Clear();
        // Even with the current manager's list emptied, a dropdown enabled afterwards still offers
        // Russian.
        Assert.Contains("Русский", new GameObject("Dropdown").AddComponent<LanguageDropdown>().Options);
    }

    [Fact]
    public void TheChoiceIsSavedForTheNextStart()
    {
        Load();
        Pick("en");
        // Save writes each key as "key = value" under its section header.
        Assert.Contains("Selected = en", File.ReadAllText(ConfigPath));
        // A restart without deleting the config; the first test shows that Russian is chosen on a
        // start that has no saved choice, so English here comes from the file.
        Dispose();
        StandInGame.Setup();
        Load();
        Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
    }

    [Fact]
    public void LabelsAndFixedTextsFollowTheLanguage()
    {
        Load();
        // Developer is a plain text set once by the scene builder, with no localized reference,
        // yet it follows each locale switch below.
        SceneManager.LoadScene("Menu", LoadSceneMode.Single);
        var developer = Resources.FindObjectsOfTypeAll<TMP_Text>().Single(text => text.gameObject.name == "Developer");
        Pick("en");
        Assert.Equal(("Play", "Developed by"), (Label(PlayKey), developer.text));
        Pick("ru");
        Assert.Equal(("Играть", "Разработчик"), (Label(PlayKey), developer.text));
    }

    [Fact]
    public void FixedTextsReadInRussianUnderRussianOnly()
    {
        Load();
        var reused = NewText("Developed by");
        Assert.Equal("Разработчик", reused.text);
        // An unrelated text keeps whatever it is given.
        reused.text = "Score";
        // A text that begins with a known sentence has that sentence translated and the rest, "
        // Bye", kept.
        Assert.Equal("Спасибо всем участникам сервера Discord за отзывы и поддержку. Bye",
            NewText("With thanks to everyone in the Discord server for their feedback and support. Bye").text);
        Pick("en");
        // Under English nothing is translated, and the earlier "Score" is left alone.
        Assert.Equal(("Developed by", "Score"), (NewText("Developed by").text, reused.text));
    }

    [Theory]
    [InlineData("ru", "Gold: 1,5K", "1,5K", "2 мин 5 с")]
    [InlineData("en", "1.5K Gold", "1.5K", "2m 5s")]
    public void FormatsFollowTheLanguage(string code, string cost, string number, string time)
    {
        Load();
        Pick(code);
        var display = Resources.FindObjectsOfTypeAll<UpgradeTextDisplay>().Single();
        display.UpdateText();
        var timer = Resources.FindObjectsOfTypeAll<GameTimer>().Single();
        // Under Russian 1500 becomes "1,5K" and the cost moves after the currency, while Format
        // stays as it was, so only the output is reordered; 125 seconds reads "2 мин 5 с" instead
        // of "2m 5s".
        Assert.Equal((cost, "[COST_ABB] [CURRENCY]", number, time),
            (display.GetComponent<TMP_Text>().text, display.Format, LocalizedNumberHelper.Format(1500f), timer.GetTimeAsString()));
    }

    [Fact]
    public void TheFallbackFontIsListedOnce()
    {
        Load();
        SceneManager.LoadScene("Menu", LoadSceneMode.Single);
        // Reloading Menu after the list is cleared puts the font back, and only once.
        Assert.Single(TMP_Settings.fallbackFontAssets, font => font.name == "LegionRussianFont");
        TMP_Settings.fallbackFontAssets.Clear();
        SceneManager.LoadScene("Menu", LoadSceneMode.Single);
        Assert.Single(TMP_Settings.fallbackFontAssets, font => font.name == "LegionRussianFont");
    }

    [Fact]
    public void OneBannerSitsUnderEachButtonAndFollowsIt()
    {
        Load();
        SceneManager.LoadScene("Menu", LoadSceneMode.Single);
        SceneManager.LoadScene("Pause", LoadSceneMode.Additive);
        var banners = Resources.FindObjectsOfTypeAll<Button>().Where(button => button.gameObject.name == "DrareDexBanner").ToArray();
        // Menu and Pause each hold one button, and each banner ends up in a different parent
        // panel.
        Assert.Equal((2, 2), (banners.Length, banners.Select(banner => banner.transform.parent).Distinct().Count()));
        foreach (var banner in banners) banner.onClick.Invoke();
        Assert.Contains("draredex.example/g/legion-mm", log.ToString());
        Assert.Contains("draredex.example/g/legion-ps", log.ToString());
        var rect = (RectTransform)banners[0].transform;
        var button = (RectTransform)rect.parent.Find("Button");
        Assert.Equal("Все новинки Steam в день выхода\nDrareDex.example", banners[0].GetComponentInChildren<TMP_Text>(true).text);
        // The button sits at y -100 with height 60, so -100 - 60 - 18 gives -178.
        Assert.Equal(new Vector2(0f, -178f), rect.anchoredPosition);
        button.sizeDelta = new Vector2(300f, 80f);
        button.anchoredPosition = new Vector2(10f, -50f);
        // RunFrame sends LateUpdate to enabled behaviours, and after it the banner follows the
        // moved button: same size, and -50 - 80 - 18 gives -148.
        Application.RunFrame();
        Assert.Equal((new Vector2(300f, 80f), new Vector2(10f, -148f)), (rect.sizeDelta, rect.anchoredPosition));
    }

    [Fact]
    public void AChangedSourceStaysEnglishWithAWarning()
    {
        // Changing an English entry before Load leaves three unchanged strings translated and one
        // reported as changed, and that one keeps the English text under Russian.
        GameTable("MainMenu_en").GetEntry(101263495651329L).Value = "Options";
        Load();
        Assert.Contains("Русский перевод 1.0.0: 3 строк", log.ToString());
        Assert.Contains("Исходник изменился: 1 строк", log.ToString());
        Assert.Equal("Options", LocalizationSettings.StringDatabase.GetTableAsync("MainMenu", Locale("ru")).Result.GetEntry(101263495651329L).Value);
    }

    [Theory]
    [InlineData("en", "Исходный английский язык не найден.")]
    [InlineData("PauseMenu_en", "Не удалось загрузить таблицу PauseMenu.")]
    public void AMissingSourceLeavesRussianOut(string missing, string error)
    {
        if (missing == "en")
        {
            LocalizationSettings.AvailableLocales.Locales.Remove(Locale("en"));
        }
        else
        {
            // A destroyed table stays in the database list but compares equal to null, so the
            // database's table lookup skips it.
            Object.Destroy(GameTable(missing));
        }
        Load();
        Assert.Contains("[Error  :Русский перевод DrareDex] " + error, log.ToString());
        // No Russian locale is added after either failure.
        Assert.Null(Locale("ru"));
    }

    [Fact]
    public void AnUnknownSavedCodeFallsBackToRussian()
    {
        // The ConfigFile written here saves the value at once, so Load reads "xx", finds no such
        // locale and picks Russian.
        new ConfigFile(ConfigPath).Bind("Language", "Selected", "ru", "").Value = "xx";
        Load();
        Assert.Equal("ru", LocalizationSettings.SelectedLocale.Identifier.Code);
    }

    [Theory]
    [InlineData("tag", "Неверный формат перевода.")]
    [InlineData("count", "Неверное число строк.")]
    [InlineData("hash", "Повреждена строка перевода.")]
    [InlineData("repeat", "Повреждена строка перевода.")]
    [InlineData("extra", "Лишние данные в переводе.")]
    public void ReadRejectsMalformedData(string fault, string message)
    {
        // Builds the data with BinaryWriter: a tag, an entry count, then per entry a table name, a
        // long key, a hash string and the text.
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        // A tag other than "LEGION_RU_1" is rejected.
        writer.Write(fault == "tag" ? "LEGION_RU_2" : "LEGION_RU_1");
        var entries = fault == "repeat" ? 2 : 1;
        // A count of 10001 is rejected even though only one entry follows.
        writer.Write(fault == "count" ? 10001 : entries);
        for (var index = 0; index < entries; index++)
        {
            writer.Write("MainMenu");
            writer.Write(1L);
            // A two-character hash fails where a 64-character one passes.
            writer.Write(fault == "hash" ? "AB" : new string('A', 64));
            writer.Write("Текст");
        }
        if (fault == "extra")
        {
            // One byte after the last entry is reported as extra data.
            writer.Write((byte)0);
        }
        stream.Position = 0;
        Assert.Equal(message, Assert.Throws<InvalidDataException>(() => TranslationData.Read(stream)).Message);
    }

    [Fact]
    public void ATextDestroyedBySceneLoadIsDroppedOnRefresh()
    {
        Load();
        var text = NewText("Developed by");
        // The text is not kept, so this Single load destroys it.
        SceneManager.LoadScene("Menu", LoadSceneMode.Single);
        Pick("en");
        // After the locale switch the destroyed text still holds its Russian value, and no error
        // stops the refresh.
        Assert.Equal("Разработчик", text.text);
    }
}

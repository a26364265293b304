// The host's part: the stand-in game under BepInEx loads the plugin, and this prints what a player sees.
using System;
using System.Linq;
using LegionRussian;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The game and its first scene already exist when the plugin is added.
StandInGame.Setup();
var loader = new GameObject("BepInEx_Manager");
// Kept through Single scene loads, which destroy every object that is not kept.
UnityEngine.Object.DontDestroyOnLoad(loader);
loader.AddComponent<RussianLocalization>();
Show();

Console.WriteLine("> The player picks English and opens the menu, then the pause menu.");
Pick("en");
// The Single load rebuilds Menu, and Pause is then added on top of it.
SceneManager.LoadScene("Menu", LoadSceneMode.Single);
SceneManager.LoadScene("Pause", LoadSceneMode.Additive);
Show();

Console.WriteLine("> The player picks Russian.");
Pick("ru");
Show();
// Destroys everything and resets the static engine state.
Application.Quit();

static void Pick(string code) => LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier(code));

static void Show()
{
    Console.WriteLine("Languages: " + string.Join(", ", LocaleManager.Instance.Languages.Select(item => item.DisplayName)));
    // An upgrade display writes its text only when UpdateText is called, so it is called before
    // the texts are printed.
    foreach (var display in Resources.FindObjectsOfTypeAll<UpgradeTextDisplay>()) display.UpdateText();
    foreach (var text in Resources.FindObjectsOfTypeAll<TMP_Text>()) Console.WriteLine($"{text.gameObject.name}: {text.text.Replace("\n", " / ")}");
    Console.WriteLine("Number: " + LocalizedNumberHelper.Format(1500f));
    Console.WriteLine("Time: " + Resources.FindObjectsOfTypeAll<GameTimer>().First().GetTimeAsString());
    // Clicking a banner prints its link, because Application.OpenURL only writes to the console
    // here.
    foreach (var banner in Resources.FindObjectsOfTypeAll<Button>().Where(item => item.gameObject.name == "DrareDexBanner")) banner.onClick.Invoke();
}

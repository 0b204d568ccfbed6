// CommonDialog and the localization (LanguageManager, LocalizedText).
using System.Globalization;
using CyneLor;
using CyneLor.Localization;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Game;

public class UiTests
{
    /// <summary>
    /// Path of the instance that ShowDialog creates under the root canvas.
    /// </summary>
    const string Dialog = "/App/RootCanvas/CommonDialog(Clone)";

    [Fact]
    public void ShowDialogShowsTheMessageAndOkOrCancelRunsItsCallbackAndClosesIt()
    {
        Start("BlankPage");
        // Each button gets a fresh dialog, so exactly one callback must run per click.
        foreach (var button in new[] { "okButton", "cancelButton" })
        {
            var ran = new List<string>();
            CommonDialog.ShowDialog(Find("/App/RootCanvas").transform, "Delete the decal?", () => ran.Add("okButton"), () => ran.Add("cancelButton"));
            Settle();
            var dialog = Find(Dialog);
            Assert.Equal("Delete the decal?", Text(Dialog + "/messageText"));
            Click(Dialog + "/" + button);
            Assert.Equal(new[] { button }, ran);
            // Unity's overloaded == treats a destroyed object as null, so this checks that the
            // dialog was destroyed.
            Assert.True(dialog == null, "the dialog is still in the scene");
        }
    }

    [Fact]
    public void LocalizedTextShowsItsKeysTextWhenEnabled()
    {
        Player.Reset();
        var go = new GameObject("Label");
        // The object is inactive until the key is set, so enabling it fills the text with the key
        // in place.
        go.SetActive(false);
        go.AddComponent<LocalizedText>().key = "login.user_disabled";
        go.SetActive(true);
        Assert.Equal("This account has been disabled", go.GetComponent<Text>().text);
    }

    [Fact]
    public void LanguageManagerTakesChineseForChineseSystemsEnglishElseAndNothingForAMissingKey()
    {
        Player.Reset();
        var manager = LanguageManager.Instance;
        foreach (var language in new[] { SystemLanguage.Chinese, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional })
            Assert.Equal(Language.Chinese, manager.ConvertSystemLanguage(language));
        foreach (var language in new[] { SystemLanguage.English, SystemLanguage.Japanese, SystemLanguage.Unknown })
            Assert.Equal(Language.English, manager.ConvertSystemLanguage(language));
        // A missing key gives an empty string, not the key itself.
        Assert.Equal("", manager.FindText("login.no_such_key"));
        // Player.Reset after the change makes LanguageManager pick its language afresh, and zh-TW
        // gives Chinese. The finally restores en-US for other tests.
        CultureInfo.CurrentUICulture = new CultureInfo("zh-TW");
        try
        {
            Player.Reset();
            Assert.Equal(Language.Chinese, LanguageManager.Instance.CurrentLanguage);
            Assert.Equal("该账号已被停用", LanguageManager.Instance.FindText("login.user_disabled"));
        }
        finally { CultureInfo.CurrentUICulture = new CultureInfo("en-US"); }
    }
}

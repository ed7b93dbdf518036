/*
 * Service tests cover the game's audio switches, remote settings, the break that picks a rate
 * dialog or an interstitial, banners, cloud sign-in and saves, the local save file, tester mode,
 * reloading and the localized title. Each test uses a Game helper with its own data folder and
 * often calls Launch again to check what a fresh start reads back from gameData.dat or
 * PlayerPrefs. Results are read from singleton instances, from UI objects found by name and from
 * lines printed to the captured console.
 */
using System;
using CloudOnce;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void MusicAndSoundSwitchesAreSavedAndRestored()
    {
        using Game game = new Game();
        // Switching both off must mute the music source and both sound sources; after a relaunch,
        // music alone is switched back on, so its volume is 1 and sound stays at 0.
        game.Do("Options", "Music", "Sound");
        AudioController audio = AudioController.instance;
        Assert.Equal(new[] { 0f, 0f, 0f }, new[] { audio.musicSource.volume, audio.soundSource.volume, audio.soundSource2.volume });
        Assert.False(audio.musicToggle.isOn || audio.soundToggle.isOn);
        game.Launch();
        game.Do("Options", "Music");
        audio = AudioController.instance;
        Assert.True(audio.musicToggle.isOn);
        Assert.False(audio.soundToggle.isOn);
        Assert.Equal(new[] { 1f, 0f }, new[] { audio.musicSource.volume, audio.soundSource.volume });
    }

    [Fact]
    public void RemoteSettingsSetThePeriodsAndTheBreakAfterARoundShowsTheRateDialog()
    {
        using Game game = new Game(launch: false);
        // The google_play_ad_trigger_period key must land in ad_trigger_period, and a rate period
        // of 2 must make the rate dialog show at the break after a round of a few seconds.
        game.Write("RemoteSettings.json", "{\"rate_trigger_period\":2,\"google_play_ad_trigger_period\":50}");
        game.Launch();
        Assert.Equal(new[] { 2f, 50f }, new[] { Service.instance.rate_trigger_period, Service.instance.ad_trigger_period });
        game.StartRound();
        game.Spin(1);
        game.Do("wait 3.1");
        Assert.NotNull(game.Find<Button>("Yes"));
    }

    [Fact]
    public void BreakPrefersTheDueRateDialogThenADueInterstitialElseLogsWhy()
    {
        using Game game = new Game();
        Service service = Service.instance;
        // On a fresh launch the break only logs that the ad timer is too low; after 180 seconds
        // the rate dialog is shown in preference to an ad.
        service.TriggerBreak();
        Assert.Contains("[MyLog] ad_timer is too low", game.Log);
        game.Do("wait 180");
        service.TriggerBreak();
        Assert.NotNull(game.Find<Button>("Yes"));
        // Answering No marks the app rated without opening the store, so the next break falls
        // through to an interstitial, which resets ad_timer to 0.
        game.Do("No");
        Assert.True(service.data.rated);
        Assert.DoesNotContain("OpenURL", game.Log);

        service.TriggerBreak();
        Assert.Equal(1, game.Count("[Ads] Interstitial YOUR_ANDROID_INTERSTITIAL_ID shown"));
        Assert.Equal(0, service.ad_timer);
        // Ninety seconds after an ad, the break finds the next interstitial not ready and two
        // loads have been logged; once ads are disabled, the break only logs the paid-app message.
        game.Do("wait 90");
        service.TriggerBreak();
        Assert.Contains("[MyLog] Interstitial is not ready yet", game.Log);
        Assert.Equal(2, game.Count("[Ads] Interstitial YOUR_ANDROID_INTERSTITIAL_ID loaded"));
        service.DisableAds();
        service.TriggerBreak();
        Assert.Contains("[MyLog] this is paid app! ads_free is true", game.Log);
    }

    [Fact]
    public void RateDialogLaterOnlyClosesYesOpensTheStoreAndRatedRemovesItForGood()
    {
        using Game game = new Game();
        Service service = Service.instance;
        // With rate_timer at 50, Later must close the dialog without rating and reset the timer
        // below 0.1.
        service.rate_timer = 50;
        service.rateApp.ShowRateAppDialog();
        game.Do("Later");
        Assert.Null(game.Find<Button>("Yes"));
        Assert.False(service.data.rated);
        Assert.True(service.rate_timer < 0.1f);
        service.rateApp.ShowRateAppDialog();
        // Yes opens the store link, marks the app rated and clears rateApp; after a relaunch
        // neither the reference nor any RateAppUI object may come back, inactive ones included,
        // since FindObjectsOfType(true) lists those too.
        game.Do("Yes");
        Assert.Contains("[Application] OpenURL market://details?id=com.example.stacking", game.Log);
        Assert.True(service.data.rated && service.rateApp == null);
        game.Launch();
        Assert.True(Service.instance.rateApp == null);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Transform>(true), t => t.gameObject.name == "RateAppUI");
    }

    [Fact]
    public void BannerShowsAndHidesUntilAdsAreDisabled()
    {
        using Game game = new Game();
        Service service = Service.instance;
        // One banner load serves two shows; after DisableAds a second hidden line appears,
        // ShowBanner adds no shown line, and ads_free is saved.
        service.ShowBanner();
        service.HideBanner();
        service.ShowBanner();
        Assert.Equal(1, game.Count("[Ads] Banner 111 loaded"));
        Assert.Equal(2, game.Count("[Ads] Banner 111 shown"));
        service.DisableAds();
        service.ShowBanner();
        Assert.Equal(2, game.Count("[Ads] Banner 111 hidden"));
        Assert.Equal(2, game.Count("[Ads] Banner 111 shown"));
        Assert.Contains("\"ads_free\":true", game.Read("gameData.dat"));
    }

    [Fact]
    public void SignSwitchSignsInAndOutAndTheNextLaunchSignsInByItself()
    {
        using Game game = new Game();
        // Signing in must enable the leaderboard and achievements buttons, relabel the switch Sign
        // out and load an avatar texture.
        game.Do("PlayCenter", "SignSwitch");
        Assert.True(Cloud.IsSignedIn);
        Assert.True(game.Find<Button>("Leaderboard").interactable && game.Find<Button>("Achievements").interactable);
        Assert.Equal("Sign out", game.Find<TextMeshProUGUI>("SignText").text);
        Assert.NotNull(game.Find<RawImage>("PlayerAvatar").texture);
        game.Do("Leaderboard", "Achievements");
        Assert.Contains("[Cloud] leaderboard overlay", game.Log);
        Assert.Contains("[Cloud] achievements overlay", game.Log);

        // A relaunch signs in without a tap; signing out disables the buttons, and asking for the
        // leaderboard overlay signs in again within a 0.02 second wait.
        game.Launch();
        game.Do("PlayCenter");
        Assert.True(Cloud.IsSignedIn);
        Assert.NotNull(game.Find<RawImage>("PlayerAvatar"));
        game.Do("SignSwitch");
        Assert.False(Cloud.IsSignedIn || game.Find<Button>("Leaderboard").interactable);
        Service.instance.playCenter.ShowLeaderboardOverlay();
        game.Do("wait 0.02");
        Assert.True(Cloud.IsSignedIn);
    }

    [Fact]
    public void ScoresLoadAndEachSaveGoesToTheCloudWhichALoadBringsBack()
    {
        using Game game = new Game();
        game.Do("PlayCenter", "SignSwitch");
        DataController data = Service.instance.data;
        PlayCenterController playCenter = Service.instance.playCenter;
        // The first cloud load finds nothing and must keep the local best count of 20; after Save,
        // zeroing both bests and loading again must bring back 7 and 20.
        data.best_count = 20;
        playCenter.LoadFromCloud();
        Assert.Contains("[MyLog] Failed load from Cloud", game.Log);
        Assert.Equal(20, data.best_count);
        data.best_height = 7;
        data.Save();
        data.best_height = data.best_count = 0;
        playCenter.LoadFromCloud();
        Assert.Equal(new[] { 7, 20 }, new[] { data.best_height, data.best_count });
        // After one submitted score, loading the scores must log a count of 1 and the local
        // player.
        playCenter.SubmitScore(7);
        playCenter.LoadScores();
        Assert.Contains("[MyLog] Scores count 1", game.Log);
        Assert.Contains("[MyLog] LocalPlayer", game.Log);
    }

    [Fact]
    public void SavedDataStartsFromDefaultsWithThePrefsBestScoreAndComesBack()
    {
        using Game game = new Game(launch: false);
        // The data path points at the test folder before launch, and with no save file a
        // PlayerPrefs bestScore of 6 is expected to seed best_height.
        Application.persistentDataPath = game.Folder;
        PlayerPrefs.SetInt("bestScore", 6);
        game.Launch();
        DataController data = Service.instance.data;
        Assert.True(data.sound && data.music && !data.ads_free && !data.rated && !data.tester && data.best_count == 0);
        Assert.Equal(6, data.best_height);
        data.best_count = 3;
        data.rated = true;
        data.Save();
        game.Launch();
        Assert.True(Service.instance.data.rated && Service.instance.data.best_count == 3);
        // An unreadable save file must fall back to the defaults rather than keep the earlier
        // rated flag and best count.
        game.Write("gameData.dat", "not json");
        game.Launch();
        Assert.False(Service.instance.data.rated || Service.instance.data.best_count != 0);
    }

    [Fact]
    public void QuickUnlockTapsTurnOnTesterModeWhoseDebugPanelWorks()
    {
        using Game game = new Game();
        game.Do("Options");
        // Eight Unlock taps 0.4 seconds apart must not turn on tester mode, while eight quick taps
        // must; the FPS text then reads about 60.
        for (int i = 0; i < 8; i++) game.Do("Unlock", "wait 0.4");
        Assert.False(Service.instance.data.tester);
        for (int i = 0; i < 8; i++) game.Do("Unlock");
        Assert.True(Service.instance.data.tester);
        game.Do("wait 0.6");
        Assert.InRange(int.Parse(game.Find<Text>("FPS").text), 59, 61);

        // Tester mode must survive a relaunch; the debug panel toggles, ClearData turns tester
        // mode off, and ClearAll must leave best_height at 4 from the bestScore pref while zeroing
        // the pref, as ClearPrefs does too.
        game.Launch();
        Assert.True(Service.instance.data.tester);
        game.Do("DebugPanel");
        Assert.Null(game.Find<Button>("Quit"));
        game.Do("DebugPanel", "ClearData");
        Assert.False(Service.instance.data.tester);
        PlayerPrefs.SetInt("bestScore", 4);
        game.Do("ClearAll");
        Assert.Equal(4, Service.instance.data.best_height);
        Assert.Equal(0, PlayerPrefs.GetInt("bestScore", 0));
        PlayerPrefs.SetInt("bestScore", 4);
        game.Do("ClearPrefs");
        Assert.Equal(0, PlayerPrefs.GetInt("bestScore", 0));
        // Reload must destroy the old controller, which Unity's == then reports as null, and Quit
        // must set the engine's quit flag.
        GameController before = game.Controller;
        game.Do("Reload");
        Assert.True(before == null);
        game.Do("Quit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void ReloadKeepsOneServiceAndTheCopyDropsItsKeptUi()
    {
        using Game game = new Game();
        Service service = Service.instance;
        // Reloading with R must keep the same Service and exactly one DebugCanvas and one
        // RateAppUI, inactive ones counted, and bring back the menu's Play button.
        game.Do("key R", "wait 0.1");
        Assert.Same(service, Service.instance);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Service>());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(true), t => t.gameObject.name == "DebugCanvas");
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(true), t => t.gameObject.name == "RateAppUI");
        Assert.NotNull(game.Find<Button>("Play"));
    }

    [Fact]
    public void TitleIsRussianUnderARussianOrUkrainianLanguageOnly()
    {
        using Game game = new Game(launch: false);
        string lang = Environment.GetEnvironmentVariable("LANG");
        try
        {
            // Russian and Ukrainian locales must give the Russian title and English the English
            // one, with no RussianText left on the title after the last, English launch; finally
            // restores the earlier LANG for later tests.
            foreach (string language in new[] { "ru_RU.UTF-8", "uk_UA.UTF-8", "en_US.UTF-8" })
            {
                Environment.SetEnvironmentVariable("LANG", language);
                game.Launch();
                game.Do("wait 0.02");
                Assert.Equal(language == "en_US.UTF-8" ? "Build the highest stack" : "Построй самую высокую башню", game.Find<TextMeshProUGUI>("Title").text);
            }
            Assert.Null(game.Find<RussianText>("Title"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("LANG", lang);
        }
    }
}

// Main menu jobs through scene 0 of the start.
using System;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>
/// Starts the menu scene with chosen PlayerPrefs and checks how it applies a finished level's
/// result, sells and equips weapons, keeps settings, unlocks sectors and maps, toggles god mode,
/// and runs its animations and panels. Tests read state back through the MainMenu component, looked
/// up on each access, and through the saved prefs. Host.Start starts the game afresh, so values
/// saved earlier can be read back.
/// </summary>
public class MenuTests : GameTest
{
    MainMenu Menu { get { return Find<MainMenu>("MainMenu"); } }

    [Fact]
    public void OtherVersionWipesPrefsAndScalesResolution()
    {
        // A stored Version other than 1004 wipes the prefs, as totalFunds dropping from 500 to 0
        // shows, and then stores 1004. resolGain 0.5 with a native width of 1920 gives a 960 by
        // 540 screen.
        PlayerPrefs.SetInt("Version", 3);
        PlayerPrefs.SetInt("totalFunds", 500);
        Host.Start();
        Assert.Equal(1004, PlayerPrefs.GetInt("Version"));
        Assert.Equal(0, PlayerPrefs.GetInt("totalFunds"));
        Assert.Equal(1920, PlayerPrefs.GetInt("nativeWidth"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("resolGain"));
        Assert.Equal(960, Screen.width);
        Assert.Equal(540, Screen.height);
    }

    [Fact]
    public void LastResultIsAddedToFragsFundsAndItsSector()
    {
        // Result 30 for map1 sector 1 lands in the middle slot, turning 5;0;12 into 5;30;12. It is
        // also added to both totals: 10 + 30 = 40 frags and 20 + 30 = 50 funds.
        PlayerPrefs.SetInt("currentLocationResult", 30);
        PlayerPrefs.SetString("locationName", "map1");
        PlayerPrefs.SetInt("locationNum", 1);
        PlayerPrefs.SetString("result_map1", "5;0;12");
        PlayerPrefs.SetInt("totalFrags", 10);
        PlayerPrefs.SetInt("totalFunds", 20);
        StartMenu();
        Assert.Equal("5;30;12", PlayerPrefs.GetString("result_map1"));
        Assert.Equal("40", Menu.totalFrags.text);
        Assert.Equal("Available funds:  50 z", Menu.totalFunds.text);
        Assert.Equal(0, PlayerPrefs.GetInt("currentLocationResult"));
        // Unowned weapons show their price tint.
        Assert.True(Menu.weapons[0].buyTint.gameObject.activeSelf);
        Assert.Equal("1000 z", Menu.weapons[0].buyTint.GetChild(0).GetChild(0).GetComponent<Text>().text);
        Assert.False(Menu.weapons[7].buyTint.gameObject.activeSelf);
    }

    [Fact]
    public void TutorialSectorOneOnTheFirstStartGetsAResultRecord()
    {
        StartMenu();
        // On a first start, sector 1 records its 6 frags in the second slot of result_map_tutor
        // rather than in result_map1.
        Do("send MainMenu OpenLevelsContainer False", "wait 0.1", "click map1_sector1", "wait 3",
            "send PlayerSpawn ExitToMainMenu 6", "wait 1");
        Assert.Equal("0;6", PlayerPrefs.GetString("result_map_tutor"));
        Assert.Equal("6", Menu.totalFrags.text);
        Assert.Equal(0, PlayerPrefs.GetInt("currentLocationResult"));
        Assert.DoesNotContain("Exception", Log);
    }

    [Fact]
    public void NegativeResultAddsNothingAndSavedGodModeIsRestored()
    {
        // A result of -1 adds nothing, so frags stay 0. A saved godmode of 1 turns god mode on and
        // shows it in the version text.
        PlayerPrefs.SetInt("currentLocationResult", -1);
        PlayerPrefs.SetInt("godmode", 1);
        StartMenu();
        Assert.Equal("0", Menu.totalFrags.text);
        Assert.True(MainMenu.godMode);
        Assert.Equal("GOD mode ON", Menu.Version.text);
    }

    Text Caption(int num) { return Menu.weapons[num].buyTint.GetChild(0).GetComponent<Text>(); }

    [Fact]
    public void WeaponIsBoughtOnTheSecondPressWithinTheCountdown()
    {
        PlayerPrefs.SetInt("totalFunds", 1500);
        StartMenu();
        // The first press arms the purchase, with a 5 s countdown in the caption. A second press 1
        // s later buys: 1500 - 1000 = 500 funds left, and the weapon is saved as available and
        // enabled and loses its price tint.
        Do("send MainMenu OnWeaponPress 0");
        Assert.Equal("Tap to confirm, 5", Caption(0).text);
        Do("wait 1", "send MainMenu OnWeaponPress 0");
        Assert.Equal(500, PlayerPrefs.GetInt("totalFunds"));
        Assert.Equal("Available funds:  500 z", Menu.totalFunds.text);
        var saved = Constants.LoadWeaponsClass(new Constants.WeaponsClass());
        Assert.True(saved.wConf[0].avail);
        Assert.True(saved.wConf[0].en);
        Assert.False(Menu.weapons[0].buyTint.gameObject.activeSelf);
    }

    [Fact]
    public void ArmedPurchaseTimesOutAndTooLittleMoneyArmsNothing()
    {
        PlayerPrefs.SetInt("totalFunds", 1500);
        StartMenu();
        // After 6 s an armed purchase lapses back to BUY, so the next press only rearms it and
        // charges nothing. With 1500 funds, weapon 1 does not arm at all.
        Do("send MainMenu OnWeaponPress 0", "wait 6");
        Assert.Equal("BUY", Caption(0).text);
        Do("send MainMenu OnWeaponPress 0");
        Assert.Equal("Tap to confirm, 5", Caption(0).text);
        Assert.Equal(1500, PlayerPrefs.GetInt("totalFunds"));
        Do("send MainMenu OnWeaponPress 1");
        Assert.Equal("BUY", Caption(1).text);
    }

    [Fact]
    public void OwnedWeaponIsEquippedAloneInItsSlotAndReadBack()
    {
        PlayerPrefs.SetInt("totalFunds", 5020);
        StartMenu();
        // Weapons 4 and 8 each get two presses; 4 ends up as lastWeapon with its model shown.
        // After a restart, weapon 8 is enabled and weapon 7 is not, weapon 4 stays enabled, and
        // weapon 8 shows its enabled sprite.
        Do("send MainMenu OnWeaponPress 4", "send MainMenu OnWeaponPress 4");
        Do("send MainMenu OnWeaponPress 8", "send MainMenu OnWeaponPress 8");
        Assert.Equal(4, PlayerPrefs.GetInt("lastWeapon"));
        Assert.True(Menu.weapons[4].weaponModel.gameObject.activeSelf);
        Host.Start();
        var conf = Constants.LoadWeaponsClass(new Constants.WeaponsClass()).wConf;
        Assert.True(conf[8].en);
        Assert.False(conf[7].en);
        Assert.True(conf[4].en);
        Assert.Same(Menu.weapons[8].texEn, Menu.weapons[8].Img.sprite);
    }

    [Fact]
    public void SettingsShowAndSaveTheirPrefs()
    {
        // resolGain 0.5 selects the third resolution toggle. The restart button appears only once
        // a resolution changes.
        PlayerPrefs.SetInt("RTShadows", 1);
        PlayerPrefs.SetFloat("resolGain", 0.5f);
        StartMenu();
        Do("send MainMenu OpenSettings True");
        Assert.True(Menu.resolSettings[2].isOn);
        Assert.True(Menu.rtShadows.isOn);
        Assert.False(Menu.showFPS.isOn);
        Assert.False(Menu.restartButton.gameObject.activeSelf);
        Do("click Resolution0");
        Assert.Equal(1f, PlayerPrefs.GetFloat("resolGain"));
        Assert.True(Menu.restartButton.gameObject.activeSelf);
        // A tap on the group's only toggle that is on leaves it on.
        Do("click Resolution0");
        Assert.True(Menu.resolSettings[0].isOn);
        Assert.False(Menu.resolSettings[2].isOn);
        // Each toggle click flips its pref: showFPS becomes 1 and RTShadows goes from 1 to 0.
        Do("click ShowFPSToggle", "click RTShadowsToggle");
        Assert.Equal(1, PlayerPrefs.GetInt("showFPS"));
        Assert.Equal(0, PlayerPrefs.GetInt("RTShadows"));
    }

    [Fact]
    public void SevenTapsWithinThreeSecondsToggleGodModeAndSixDoNot()
    {
        StartMenu();
        // Six taps fall short and lapse after 3.1 s. Seven taps turn god mode on, which is saved
        // as 1.
        for (int i = 0; i < 6; i++) Do("send MainMenu godModeEnabler");
        Do("wait 3.1");
        Assert.False(MainMenu.godMode);
        for (int i = 0; i < 7; i++) Do("send MainMenu godModeEnabler");
        Do("wait 3");
        Assert.True(MainMenu.godMode);
        Assert.Equal(1, PlayerPrefs.GetInt("godmode"));
        Assert.Equal("GOD mode ON", Menu.Version.text);
    }

    [Fact]
    public void SkinPickerWrapsAndSaves()
    {
        StartMenu();
        // The skin index wraps: minus from 0 gives 9, and plus from 9 gives 0.
        Do("send MainMenu skinMinus");
        Assert.Equal(9, PlayerPrefs.GetInt("playerSkin"));
        Do("send MainMenu skinPlus");
        Assert.Equal(0, PlayerPrefs.GetInt("playerSkin"));
    }

    [Fact]
    public void PanelsSwitchAndLeaveShowsTheAdsPanel()
    {
        StartMenu();
        // Opening levels with True goes online, shows the multiplayer indicator and hides the
        // weapons panel; False goes back offline.
        Do("send MainMenu OpenWeaponsContainer");
        Assert.True(Menu.weaponsContainer.gameObject.activeSelf);
        Do("send MainMenu OpenLevelsContainer True");
        Assert.False(PhotonNetwork.offlineMode);
        Assert.True(Menu.multiplayerIndy.gameObject.activeSelf);
        Assert.False(Menu.weaponsContainer.gameObject.activeSelf);
        Do("send MainMenu OpenLevelsContainer False");
        Assert.True(PhotonNetwork.offlineMode);
        Assert.True(Menu.singleIndy.gameObject.activeSelf);
        // Hover shows a weapon's selector, and hover exit hides it.
        Do("send MainMenu OnHover 3");
        Assert.True(Menu.weapons[3].Selector.enabled);
        Do("send MainMenu OnHoverExit 3");
        Assert.False(Menu.weapons[3].Selector.enabled);
        // Leaving first shows the ads panel without quitting; once adsPassed is 1, the same
        // command quits.
        Do("send MainMenu LeaveGame");
        Assert.True(Menu.leaveADS.gameObject.activeSelf);
        Assert.False(Application.quitRequested);
        PlayerPrefs.SetInt("adsPassed", 1);
        Assert.False(Host.Execute("send MainMenu LeaveGame"));
        Assert.True(Application.quitRequested);
    }

    Button[] SectorButtons(string map) { return Find<LevelStart>(map).mapsButtons; }

    [Fact]
    public void PassedSectorsAndTheNextTwoUnlock()
    {
        // A passed sector 1 unlocks all three map1 sectors, and sectors 0 and 1 differ in colour.
        // The fresh map2 gets a 0;0;0 record and opens only its first two sectors.
        PlayerPrefs.SetString("result_map1", "0;7;0");
        StartMenu();
        Do("send MainMenu OpenLevelsContainer False", "wait 0.1");
        Button[] b = SectorButtons("map1");
        Assert.True(b.All(x => x.interactable));
        Assert.NotEqual(b[0].colors.normalColor, b[1].colors.normalColor);
        Do("send LevelChoose SelectMap 1", "wait 0.1");
        Assert.Equal("0;0;0", PlayerPrefs.GetString("result_map2"));
        b = SectorButtons("map2");
        Assert.Equal(new[] { true, true, false }, b.Select(x => x.interactable));
    }

    [Fact]
    public void GodModeUnlocksEverySector()
    {
        PlayerPrefs.SetInt("godmode", 1);
        StartMenu();
        Do("send MainMenu OpenLevelsContainer False", "wait 0.1");
        Assert.True(SectorButtons("map1").All(x => x.interactable));
    }

    [Fact]
    public void MapChooserShowsOneMapAndRestoresIt()
    {
        // lastMap 2 shows map3 alone. Choosing map 0 saves it and removes map3 from view.
        PlayerPrefs.SetInt("lastMap", 2);
        StartMenu();
        Do("send MainMenu OpenLevelsContainer False", "wait 0.1");
        Assert.True(GameObject.Find("map3") != null);
        Assert.True(GameObject.Find("map1") == null);
        Do("send LevelChoose SelectMap 0");
        Assert.Equal(0, PlayerPrefs.GetInt("lastMap"));
        Assert.True(GameObject.Find("map3") == null);
    }

    [Fact]
    public void LogoScalesThenMusicLoopsAndTextBlinks()
    {
        StartMenu();
        Image logo = Find<Image>("Logo");
        Text blink = Find<Text>("BlinkText");
        // The logo starts hidden. The blink text alternates between alpha 0.3 and 0.92 about every
        // half second, the logo shows and scales by 2 s, and looping music plays by 4 s.
        Assert.False(logo.enabled);
        Do("wait 0.55");
        float alpha = blink.color.a;
        Assert.True(alpha == 0.3f || alpha == 0.92f);
        Do("wait 0.5");
        Assert.NotEqual(alpha, blink.color.a);
        Do("wait 1");
        Assert.True(logo.enabled);
        Assert.NotEqual(Vector3.zero, logo.transform.localScale);
        Do("wait 2");
        AudioSource music = GameObject.Find("Canvas").GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.True(music.loop);
    }

    [Fact]
    public void FpsCounterShowsOnlyWhenEnabled()
    {
        StartMenu();
        Do("wait 1");
        // With showFPS off the counter stays disabled; with it on, a restart draws a label
        // starting with "FPS: ".
        Assert.False(Find<fpsCounter>("FPSCounter").enabled);
        PlayerPrefs.SetInt("showFPS", 1);
        Host.Start();
        Do("wait 1");
        Assert.StartsWith("FPS: ", GUI.LastLabel);
    }

    [Fact]
    public void LinkClickIsLoggedAndAccordionBringsItsComponents()
    {
        StartMenu();
        // Only a link with a known target logs its click.
        Do("click Links weapons", "click Links nowhere");
        Assert.Contains("Click on the weapons", Log);
        Assert.DoesNotContain("Click on the nowhere", Log);
        Do("send MainMenu OpenSettings True");
        // Once opened, the settings accordion carries a vertical layout, a content size fitter and
        // a toggle group.
        GameObject go = Find<Accordion>("SettingsWindow").gameObject;
        Assert.NotNull(go.GetComponent<VerticalLayoutGroup>());
        Assert.NotNull(go.GetComponent<ContentSizeFitter>());
        Assert.NotNull(go.GetComponent<ToggleGroup>());
    }
}

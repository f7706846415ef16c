using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>G52, G54, G56: the pause menu, the talent panel and the option widgets of the UI root the start builds.</summary>
public class UITests : EngineTest
{
    PlayerAvatar avatar;

    public UITests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(10, Frame);
    }

    static T Element<T>() where T : Component => UIManager.Instance.GetElement<T>();

    static void Press(UnityEngine.InputSystem.InputAction action)
    {
        action.Set(1f);
        EngineLoop.RunFrames(1, Frame);
        action.Set(0f);
    }

    [Fact]
    public void PauseStopsTimeAndGivingUpKillsThePlayerAfterConfirmation()
    {
        Press(PlayerInputController.Instance.pauseAction);
        UI_PausePanel pause = Element<UI_PausePanel>();
        Assert.True(pause.IsOpened);
        Assert.Equal(0f, Time.timeScale);

        pause.Giveup();
        UI_MessageBoxHolder box = Element<UI_MessageBoxHolder>();
        Assert.True(box.IsOpened);
        Assert.False(avatar.IsDead);
        box.Yes();
        Assert.True(avatar.IsDead);
        Assert.False(pause.IsOpened);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PassivePointRaisesTheStatIsSavedOnCloseAndIsRefusedInsideADungeon()
    {
        UI_PassivePanel panel = Element<UI_PassivePanel>();
        panel.Open();
        UI_PassiveElement vitality = panel.icons[1];
        float maxHp = avatar.MaxHp;
        vitality.GetComponentsInChildren<Button>().First(b => b.name == "Add1").onClick.Invoke();
        Assert.Equal(1, avatar.GetPassiveStat(1));
        Assert.Equal(maxHp + 2, avatar.MaxHp);
        Assert.Equal("1", vitality.pointText.text);
        Assert.Equal((avatar.maxPassivePoint - 1).ToString(), panel.pointText.text);
        panel.Close();
        Assert.Equal(1, SaveManager.Current.GetInt("PassivePoint_1"));

        DungeonManager.Instance.dungeonEnvironment["IsInDungeon"] = 1;
        panel.Open();
        panel.icons[1].AddPoint(1);
        Assert.Equal(1, avatar.GetPassiveStat(1));
        Assert.Equal(maxHp + 2, avatar.MaxHp);
    }

    [Fact]
    public void OptionWidgetsStoreTheirValuesAndTheOptionsAreSaved()
    {
        Element<UI_PausePanel>().Open();
        Toggle mute = Element<UI_MuteBackgroundAudioToggle>().toggle;
        mute.OnPointerClick(new PointerEventData());
        Assert.True(OptionsBinding.Instance.Options.GetBool("Volume_MuteBackgroundAudio"));
        UI_ScreenModeBox screenMode = Element<UI_ScreenModeBox>();
        screenMode.box.Next();
        Assert.Equal(1, OptionsBinding.Instance.DeviceOptions.GetInt("ScreenMode"));
        Assert.Equal("UI_Options_ScreenMode_Borderless", screenMode.valueText.text.text);
        OptionsBinding.Instance.Save();

        SaveData saved = new SaveData(false, ".cfg", 0);
        saved.Load("Options");
        Assert.True(saved.GetBool("Volume_MuteBackgroundAudio"));
    }
}

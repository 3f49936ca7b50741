/*
 * Drives the options menu by simulated presses and checks that the control and sound choices,
 * together with registry values, outlast a restart into a race. A second test checks that registry
 * values are stored encoded in PlayerPrefs and that each getter falls back to a default when the
 * stored text does not decode.
 */
using roar.Util;
using UnityEngine;
using Xunit;

public class OptionsTests
{
    [Fact]
    public void OptionsSwitchTheControlsAndTheSoundAndCloseKeepsThemForTheNextStart()
    {
        Game.Start("--scene", "menu");
        GuiInGame gui = GuiInGame.Instance;
        Host.Press("optionsTouch", true);
        Assert.True(gui.optionsMenu.activeSelf);
        Assert.Equal("Touch", gui.controlSchemaSwitchButtonLabel.text);
        Host.Press("controlSchemaSwitchButtonSprite", true);
        Assert.Equal("Tilt", gui.controlSchemaSwitchButtonLabel.text);
        // With tilt steering, neither on-screen steer widget may stay active; the OR fails if
        // either one does.
        Assert.False(gui.steerLeftWidget.gameObject.activeSelf || gui.steerRightWidget.gameObject.activeSelf);
        Host.Press("optionsSoundButtonSprite", true);
        Assert.Equal("Off", gui.optionsSoundLabel.text);
        Assert.Equal(0f, AudioListener.volume);
        Assert.True(gui.soundOffSprite.gameObject.activeSelf);
        Host.Press("optionsCloseButtonSprite", true);
        Assert.False(gui.optionsMenu.activeSelf);

        // These are set directly and saved before Restart, so the restarted game has them stored
        // to read back.
        Registry.Coin = 321;
        Registry.CameraOption = GameManager.FreeCameraOption.Free;
        Registry.SetCurrentChallenge(1);
        Registry.Save();
        Game.Restart("--scene", "t1", "--mode", "race");
        gui = GuiInGame.Instance;
        Assert.Equal("Tilt", gui.controlSchemaSwitchButtonLabel.text);
        Assert.Equal("Off", gui.optionsSoundLabel.text);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(GameManager.FreeCameraOption.Free, GameManager.Instance.m_freeCameraOption);
        Assert.Equal(new[] { 321, 1 }, new[] { Registry.Coin, Registry.GetCurrentChallenge() });

        Game.Run(3f);
        // Sound has been off since the options change, so the in-race sound button must bring back
        // full volume: 1 in the registry and on the listener.
        Host.Press("soundButtonSprite", true);
        Assert.Equal(1f, Registry.SoundVolume);
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void ValuesAreStoredEncodedAndAValueThatDoesNotDecodeGivesItsDefault()
    {
        Game.Start("--scene", "garage");
        Registry.Coin = 4321;
        Registry.SelectedCar = "Coupe";
        // The raw stored strings must not contain the plain values, yet StrUtil.Dec with key
        // "none" must recover "4321".
        Assert.DoesNotContain("4321", PlayerPrefs.GetString("coin"));
        Assert.DoesNotContain("Coupe", PlayerPrefs.GetString("car"));
        Assert.Equal("4321", StrUtil.Dec(PlayerPrefs.GetString("coin"), "none"));
        Assert.Equal(4321, Registry.Coin);

        // Each key now holds text that is not a valid encoding. Even "0.5" is plain text, so
        // SoundVolume reads its default 1 rather than 0.5. Coin falls back to 0, the challenge to
        // -1, and the never-set Transmission reads "AUTO".
        PlayerPrefs.SetString("coin", "#not encoded#");
        PlayerPrefs.SetString("sound", "0.5");
        PlayerPrefs.SetString("challenge", "%%");
        Assert.Equal(0, Registry.Coin);
        Assert.Equal(1f, Registry.SoundVolume);
        Assert.Equal(-1, Registry.GetCurrentChallenge());
        Assert.Equal("AUTO", Registry.Transmission);
    }
}

using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void MainMenuDrivesItsCarAsksBeforeQuittingAndContinuesToTheGarage()
    {
        Game.Start("--scene", "menu");
        // The menu car drives by itself and covers more than 5 units in 3 s.
        RoarCar car = Object.FindObjectsOfType<RoarCar>()[0];
        Vector3 start = car.transform.position;
        Game.Run(3f);
        Assert.True(Vector3.Distance(start, car.transform.position) > 5f);

        // Escape is held for a single 0.05 s step.
        Input.SetKey(KeyCode.Escape, true);
        Game.Run(0.05f);
        Input.SetKey(KeyCode.Escape, false);
        Assert.Equal("Are you sure you want to quit the game?", GuiInGame.Instance.confirmQuitTextLabel.text);
        Assert.True(Host.Press("confirmQuitCancelButton", true));
        Assert.False(GuiInGame.Instance.confirmQuitMenu.activeSelf);

        Assert.True(Host.Press("gamePausedContinueButtonTouch", true));
        Game.Run(0.1f);
        Assert.Equal("garage", Application.loadedLevelName);
        Assert.NotNull(GarageManager.Instance.Car);
    }

    [Fact]
    public void ConfirmingTheQuitQuestionEndsTheProgram()
    {
        Game.Start("--scene", "menu");
        Host.Do("key:Escape");
        Game.Run(0.1f);
        Host.Press("confirmQuitOkButton", true);
        // Confirming sets QuitRequested; the test process keeps running.
        Assert.True(Engine.QuitRequested);
    }
}

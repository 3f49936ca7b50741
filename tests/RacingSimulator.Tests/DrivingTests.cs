using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DrivingTests
{
    /// <summary>
    /// Read on every use, so it follows the new GuiInGame instance after a start or restart.
    /// </summary>
    static GuiInGame Gui { get { return GuiInGame.Instance; } }

    /// <summary>
    /// Alpha of the first red light's tint. The test expects 0.5 while driving and 1 while braking.
    /// </summary>
    static float BrakeLights(RoarCar car)
    {
        return car.GetComponent<CarController>().redLightsObj[0].GetComponent<Renderer>().material.GetColor("_TintColor").a;
    }

    [Fact]
    public void TheCarStandsUntilGoThenDrivesItselfUpTheGearsReverseShowsRAndSpaceBrakesWithTheLights()
    {
        // Start runs one 0.05 s step, so the countdown has only just begun and still shows "3".
        Game.Start("--scene", "t1", "--mode", "race");
        Assert.Equal("3", Gui.countdownLabel.text);
        Assert.True(Game.RunUntil(() => GameManager.Instance.IsPlaying(), 4f));
        Assert.Equal("N", Gui.gearLabel.text);
        // The car has not moved during the countdown: it still stands at z = 10, to two decimals.
        Assert.Equal(10f, GameManager.Instance.m_playerCar.transform.position.z, 2);

        // Down is held for one second only. After it is released the car drives itself forward
        // again.
        Input.SetKey(KeyCode.DownArrow, true);
        Game.Run(1f);
        Input.SetKey(KeyCode.DownArrow, false);
        Assert.Equal("R", Gui.gearLabel.text);
        Assert.True(Game.Printed("sound: countdown beep") && Game.Printed("sound: go"));

        RoarCar car = GameManager.Instance.m_playerCar;
        Game.Run(1f);
        List<string> gears = new List<string>();
        int speed = 0;
        // Eight half-second samples. The speed must rise at every sample, so a gear change may
        // never stall the car.
        for (int i = 0; i < 8; i++)
        {
            Game.Run(0.5f);
            Assert.True(int.Parse(Gui.speedLabel.text) > speed);
            speed = int.Parse(Gui.speedLabel.text);
            gears.Add(Gui.gearLabel.text);
        }
        // Distinct keeps the order in which gears first appear, so the first four gears must be 1,
        // 2, 3, 4 in that order.
        Assert.Equal(new[] { "1", "2", "3", "4" }, gears.Distinct().Take(4));
        Assert.True(car.GetComponent<AudioSource>().pitch > 1.5f);
        Assert.NotEqual(0f, car.GetComponent<CarSoundController>().needle.transform.localEulerAngles.x);
        Assert.NotEqual(0f, car.GetComponent<CarSoundController>().sportNeedle.transform.localEulerAngles.x);
        Assert.NotEqual(120f, Gui.indicator.needle.localEulerAngles.z);
        Assert.Equal(0.5f, BrakeLights(car));

        Input.SetKey(KeyCode.Space, true);
        Game.Run(0.5f);
        // Half a second of braking must take off more than 5 km/h.
        Assert.True(int.Parse(Gui.speedLabel.text) < speed - 5);
        Assert.Equal(1f, BrakeLights(car));
        Input.SetKey(KeyCode.Space, false);
        // The lights must be back at 0.5 within 0.1 s of releasing Space.
        Game.Run(0.1f);
        Assert.Equal(0.5f, BrakeLights(car));
        Assert.NotEqual("00:00:00", Gui.timeLabel.text);
        Assert.NotEqual("0 m", Gui.distanceLabel.text);
    }

    [Fact]
    public void GearsHoldAtTopSpeedWithoutAnException()
    {
        RoarCar car = Game.Drive("s", "time");
        // Run to just past 70.2 km/h. At that speed the gear must stay at 5 and no exception may
        // be printed.
        Assert.True(Game.RunUntil(() => car.SpeedKph > 70.2f, 30f));
        Game.Run(0.5f);
        Assert.Equal("5", Gui.gearLabel.text);
        Assert.False(Game.Printed("exception"));
    }

    [Fact]
    public void TouchButtonsAndTiltSteerAndResetPutsTheCarBackOnTheRoad()
    {
        RoarCar car = Game.Drive("t1", "race");
        Game.Run(2f);
        Host.Press("steerLeftTouch", true);
        Game.Run(0.3f);
        Host.Press("steerLeftTouch", false);
        float heading = car.transform.eulerAngles.y;
        // Steering left turns the yaw below 0, which eulerAngles wraps to 360 minus the angle,
        // hence 270 to 355.
        Assert.InRange(heading, 270f, 355f);

        Registry.CurControlSchema = Registry.ControlSchema.TiltZTilt;
        Input.acceleration = new Vector3(0.4f, 0, 0);
        Game.Run(0.5f);
        // DeltaAngle measures the turn across the 0/360 wrap.
        Assert.True(Mathf.DeltaAngle(heading, car.transform.eulerAngles.y) > 10f);

        // Space stays held, so the self-driving car is still at 0 km/h when it is checked after
        // the reset.
        Input.SetKey(KeyCode.Space, true);
        Host.Do("key:H");
        Game.Run(0.1f);
        Vector3 p = car.transform.position;
        Assert.Equal(0f, p.x, 3);
        // A reset puts the car on x = 0, at a whole multiple of 15 along z, facing 0 degrees.
        Assert.Equal(0f, p.z % 15f, 3);
        Assert.Equal(0f, car.transform.eulerAngles.y, 1);
        Assert.Equal(0, (int)car.SpeedKph);
    }

    [Fact]
    public void TheCameraButtonSwitchesRideAndFreeAndTheOptionIsKept()
    {
        RoarCar car = Game.Drive("t1", "race");
        Game.Run(2f);
        SmoothFollowCS follow = GameManager.Instance.m_mainCamera;
        // The ride camera follows between 5 and 20 units behind the car.
        Assert.InRange(car.transform.position.z - follow.transform.position.z, 5f, 20f);

        Host.Press("cameraTouch", true);
        Assert.Equal(GameManager.FreeCameraOption.Free, GameManager.Instance.m_freeCameraOption);
        Assert.True(car.m_freeLookCamera.activeSelf && car.m_reflection.activeSelf);
        Assert.False(car.m_graphics.activeSelf || follow.gameObject.activeSelf);
        Game.Run(1f);
        Assert.InRange(car.transform.position.z - car.m_freeLookCamera.transform.position.z, 3f, 10f);

        Host.Do("key:C");
        Game.Run(0.1f);
        CarController controller = car.GetComponent<CarController>();
        Assert.Equal(GameManager.FreeCameraOption.Ride, GameManager.Instance.m_freeCameraOption);
        Assert.True(controller.cams[1].enabled && controller.SportStick.activeSelf && car.m_graphics.activeSelf);
        // Switches back to Free. The restart must then bring back Free, not the Ride that came
        // first.
        Host.Press("cameraTouch", true);

        Game.Restart("--scene", "t1", "--mode", "race");
        Assert.Equal(GameManager.FreeCameraOption.Free, GameManager.Instance.m_freeCameraOption);
        car = GameManager.Instance.m_playerCar;
        Assert.True(car.m_freeLookCamera.activeSelf);
        Game.Run(1f);
        // After a restart without Drive the countdown is still running after one second, so the
        // car stands.
        Assert.Equal(0, (int)car.SpeedKph);
        Assert.InRange(car.transform.position.z - car.m_freeLookCamera.transform.position.z, 3f, 10f);
    }
}

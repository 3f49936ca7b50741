using UnityEngine;
using Xunit;

public class GarageTests
{
    static UpgradeManager Upgrades { get { return UpgradeManager.GetInstance(); } }

    [Fact]
    public void TheGarageOpensOnTheSelectedCarAndBrowsesOnceTheCameraHasTurned()
    {
        // The first start creates the data folder. The choices are saved, then read back when the
        // garage loads again.
        Game.Start("--scene", "garage");
        Registry.SelectedCar = "Coupe";
        Registry.GetPurchasedUpgrades().Add("Coupe_Speed_1");
        Registry.Save();
        Game.Restart("--scene", "garage");
        GarageManager garage = GarageManager.Instance;
        RoarCar coupe = garage.Car;
        Assert.Equal("Coupe", coupe.name);
        Assert.Equal(garage.carGaragePositions[0].transform.position, coupe.transform.position);
        Assert.True(coupe.m_carLight.activeSelf);
        // 1200 with Speed_1 bought. On the Sedan, each speed pack adds 200 to 1000: 1200, then
        // 1400.
        Assert.Equal(1200f, coupe.GetComponent<CarController>().maxMotorTorque);
        Assert.Equal("AUTO", coupe.Transmission);

        Host.Do("right");
        RoarCar sedan = garage.Car;
        // This press comes while the camera is still turning, so it is ignored and the Sedan
        // stays.
        Host.Do("right");
        Assert.Equal("Sedan", garage.Car.name);
        Assert.Equal(garage.carGaragePositions[1].transform.position, sedan.transform.position);
        // The Coupe object lives until the turn ends. After a second it is destroyed and compares
        // as false.
        Assert.True(coupe);
        Game.Run(1f);
        Assert.False(coupe);
        // The second garage slot turns the camera to 120 degrees.
        Assert.Equal(120f, Camera.main.transform.localEulerAngles.y, 0);

        Host.Do("left");
        Game.Run(1f);
        Assert.Equal("Coupe", garage.Car.name);
        // DeltaAngle lets 360 count as 0.
        Assert.Equal(0f, Mathf.DeltaAngle(0f, Camera.main.transform.localEulerAngles.y), 0);
        // the car stands turned to the camera, and its body with it
        Assert.InRange(Mathf.DeltaAngle(180f, garage.Car.GetComponent<CarController>().carBody.eulerAngles.y), -5f, 5f);
    }

    [Fact]
    public void BuyingTakesThePriceAndAppliesThePackOnlyWithEnoughCoins()
    {
        Game.Start("--scene", "garage");
        RoarCar car = GarageManager.Instance.Car;
        CarController controller = car.GetComponent<CarController>();
        Registry.Coin = 150;
        // 150 coins are not enough: no coins are taken, no pack is applied and nothing is
        // recorded.
        Assert.False(Upgrades.BuyUpgrade("Sedan_Speed_1", car));
        Assert.Equal(150, Registry.Coin);
        Assert.Equal(1000f, controller.maxMotorTorque);
        Assert.Empty(Registry.GetPurchasedUpgrades());

        Registry.Coin = 1000;
        Assert.True(Upgrades.BuyUpgrade("Sedan_Speed_1", car));
        Assert.True(Upgrades.BuyUpgrade("Sedan_Handling_1", car));
        Assert.True(Upgrades.BuyUpgrade("Sedan_Braking_1", car));
        Assert.Equal(1000 - Upgrades.GetUpgradePrice("Sedan_Speed_1") - Upgrades.GetUpgradePrice("Sedan_Handling_1") - Upgrades.GetUpgradePrice("Sedan_Braking_1"), Registry.Coin);
        // Speed, Handling and Braking give 1200 motor torque, 36 steer angle and 1200 brake
        // torque.
        Assert.Equal(new[] { 1200f, 36f, 1200f }, new[] { controller.maxMotorTorque, controller.maxSteerAngle, controller.maxBreakTorque });
        Assert.Equal(0, Upgrades.GetUpgradePrice("Sedan_Turbo_1"));
        Registry.Save();
        // The stored list decodes to exactly the three packs bought.
        Assert.Equal(3, roar.Util.StrUtil.DecStrList(PlayerPrefs.GetString("upgrades")).Count);
    }

    [Fact]
    public void NextUpgradeSkipsTheOwnedOnesAndTheOwnedOnesReachTheRaceCar()
    {
        Game.Start("--scene", "garage");
        Registry.Coin = 5000;
        string next = null;
        // next is filled through ref. The call is false once every level of that kind is owned;
        // the Sedan has two speed levels.
        Assert.True(Upgrades.GetNextUpgrade("Sedan", UpgradeManager.EnUpgradeType.Speed, ref next));
        Assert.Equal("Sedan_Speed_1", next);
        Host.Do("buy:" + next);
        Assert.True(Upgrades.GetNextUpgrade("Sedan", UpgradeManager.EnUpgradeType.Speed, ref next));
        Assert.Equal("Sedan_Speed_2", next);
        Host.Do("buy:" + next);
        Assert.False(Upgrades.GetNextUpgrade("Sedan", UpgradeManager.EnUpgradeType.Speed, ref next));
        Assert.True(Upgrades.GetNextUpgrade("Coupe", UpgradeManager.EnUpgradeType.Speed, ref next));
        Assert.Equal("Coupe_Speed_1", next);

        Host.Do("select");
        Game.Restart("--scene", "t1", "--mode", "race");
        Assert.Equal("Sedan", GameManager.Instance.m_playerCar.name);
        // 1400 is the base torque of 1000 plus both speed packs.
        Assert.Equal(1400f, GameManager.Instance.m_playerCar.GetComponent<CarController>().maxMotorTorque);
    }
}

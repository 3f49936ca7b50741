using UnityEngine;

//======================================//
// Class  : CarUpgradePack
// An upgrade on sale, a child of UpgradeManager named "<car>…<Speed|Handling|Braking>…".
//======================================//
public class CarUpgradePack : MonoBehaviour
{
	public int price;
	public float amount;

	// raises the CarController figure of the pack's type
	public void Apply(RoarCar car)
	{
		CarController controller = car.GetComponent<CarController>();
		if (name.Contains(UpgradeManager.EnUpgradeType.Speed.ToString())) { controller.maxMotorTorque += amount; }
		else if (name.Contains(UpgradeManager.EnUpgradeType.Handling.ToString())) { controller.maxSteerAngle += amount; }
		else if (name.Contains(UpgradeManager.EnUpgradeType.Braking.ToString())) { controller.maxBreakTorque += amount; }
	}
}

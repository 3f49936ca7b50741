/*
 * Shows one car at a time in a garage and cycles through them with Left and Right. Each step wraps
 * a slot index and a car-type index, spawns the new car at that slot, and starts a coroutine that
 * swings the main camera toward the slot's angle. The previous car is destroyed only once the
 * swing settles, and further steps are ignored until then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
//======================================//
// Class  : GarageManager
// 기능  : 차량 전시 장 관리
//======================================//
public class GarageManager : MonoBehaviour
{
	static GarageManager()
	{
		Active = true;
	}

	//======================================//
	// *public functions*
	//======================================//
	public void Left()
	{
		//나타나는 중 이라면
		if (null != CarPrevious)
		{
			return;
		}
		// Wraps below zero to the last entry; with 3 slots, index 0 becomes 2. Slot and car type
		// wrap independently, so their counts need not match.
		_carIndex = _carIndex - 1 < 0 ? carGaragePositions.Count - 1 : _carIndex - 1;
		_carType  = _carType - 1 < 0 ? CarRepository.Instance._lstCar.Count - 1 : _carType - 1;
		

		ChangeCar();
	}


	public void Right()
	{
		//나타나는 중 이라면
		if (null != CarPrevious)
		{
			return;
		}
		
		_carIndex = _carIndex + 1 >= carGaragePositions.Count   ? 0 : _carIndex + 1;
		_carType  = _carType  + 1 >= CarRepository.Instance._lstCar.Count ? 0 : _carType  + 1;

		ChangeCar();
	}
	
	private void ChangeCar()
	{
		// The old car stays alive until MoveCamera finishes, and while this is non-null Left and
		// Right return early.
		CarPrevious = Car;

		Car = CarRepository.Instance.Create(_carType);
		if (null != Car)
		{
			Car.transform.position    = carGaragePositions[_carIndex].transform.position;
			Car.transform.eulerAngles = carGaragePositions[_carIndex].transform.eulerAngles;
			Car.ActiveCarLight();
			UpgradeManager.GetInstance().ApplyAllUpgrades(Car);
			Car.SetTransmission(Registry.Transmission);
		}
		StartCoroutine(MoveCamera());
	}
	//======================================//
	// *private events*
	//======================================//
	IEnumerator MoveCamera()
	{
		// Seeding the velocity at 1 makes the loop run at least once; it ends once the damped
		// speed falls to 0.1 or below.
		velocityTemp = 1;

		while (Mathf.Abs(velocityTemp) > 0.1f)
		{
			Vector3 euler    = Camera.main.transform.localEulerAngles;
			float angleY = Mathf.SmoothDampAngle(euler.y, carGaragePositions[_carIndex].CameraAngleY, ref velocityTemp, 0.1f);
			Camera.main.transform.localEulerAngles = new Vector3(euler.x, angleY, euler.z);

			yield return null;
		}
		
		if (null != CarPrevious)
		{
			Destroy(CarPrevious.gameObject);
			CarPrevious = null;
		}
	}


	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		Time.timeScale        = 1;
		AudioListener.pause = false;

		for (int i = 0; i < CarRepository.Instance._lstCar.Count; i++)
		{
			GameObject car = CarRepository.Instance._lstCar[i];
			// Starts on the car whose prefab name matches the saved selection; if none matches,
			// the type stays 0.
			if (car.name == Registry.SelectedCar)
			{
				_carType = i;
				break;
			}
		}

		ChangeCar();
	}

	public List<CarGaragePosition> carGaragePositions;
	private int _carIndex;
	private int  _carType;
	private float velocityTemp;
	private RoarCar CarPrevious;
    public  RoarCar Car { get; private set; }
	public static bool Active { get; set; }
	private static GarageManager _instance;
	public static GarageManager Instance { get { return _instance; } }
}

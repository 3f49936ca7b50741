using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Indexes child CarUpgradePack objects by GameObject name, and applies or sells them to cars.
/// </summary>
public class UpgradeManager : MonoBehaviour {
	public enum EnUpgradeType
	{
		Speed,
		Handling,
		Braking
	};


    Dictionary<string, CarUpgradePack> upgrades;

    static UpgradeManager instance;
    void Awake() //<- not Start because RoarCar stuff needs to work on start
	{
		//Singleton code
		SetInstance(this);

        upgrades = new Dictionary<string, CarUpgradePack>();
		List<CarUpgradePack> l = new List<CarUpgradePack>();
		GetComponentsInChildren<CarUpgradePack>(l);
		foreach(CarUpgradePack cup in l)
		{
            // Add throws on a duplicate key, so child names must be unique.
            upgrades.Add(cup.gameObject.name, cup);
		}
	}

	// Use this for initialization
	void Start () {
		
	}

	static void SetInstance(UpgradeManager manager) { instance = manager; }

	//Get the singleton instance of this manager
	public static UpgradeManager GetInstance() { return instance; }

   

	/// <summary>
	/// 업그레이드. 돈은 X 따로 처리
	/// Upgrades specified attribute on a car
	/// </summary>
	/// <returns><c>true</c>, if upgrade was successful, <c>false</c> otherwise.</returns>
	/// <param name="upgradeName">Name of the upgrade to apply.</param>
    /// <param name="car">Car that receives the upgrade.</param>
    private bool ApplyUpgrade(string upgradeName, RoarCar car)
	{
		if(upgrades.ContainsKey(upgradeName))
		{
			upgrades[upgradeName].Apply(car); 
			return true;
		}
		return false;
	}

	public bool BuyUpgrade(string upgradeName, RoarCar car)
	{
		if (upgrades.ContainsKey(upgradeName))
		{
			CarUpgradePack cup = upgrades[upgradeName];
			// The price is checked and paid only when the upgrade exists, and the name is recorded
			// once.
			if (Registry.Coin>= cup.price)
			{
				cup.Apply(car);
				Registry.Coin = Registry.Coin - cup.price;

				if (!Registry.GetPurchasedUpgrades().Contains(upgradeName))
				{
					Registry.GetPurchasedUpgrades().Add(upgradeName);
				}
				return true;
			}
		}
		return false;
	}

	//주어진 차에 맞는 업그레이드 들을 리턴.
	private List<string> GetOwnedUpgrades(string carName)
	{
		List<string> result = new List<string>();

		foreach (string i in Registry.GetPurchasedUpgrades())
		{
			// Prefix match: an upgrade belongs to a car when its name starts with the car's name.
			if (string.Compare(carName, 0, i, 0, carName.Length) == 0)
			{
				result.Add(i);
			}
		}

		// Sorted so that upgrades are applied and offered in name order.
		result.Sort();

		return result;

    }
    private List<string> GetAvailableUpgrades(string carName)
    {
        List<string> result = new List<string>();

        foreach (string i in upgrades.Keys)
        {
            if (string.Compare(carName, 0, i, 0, carName.Length) == 0)
            {
                result.Add(i);
            }
        }

        result.Sort();

        return result;

    }
    //주어진 차량의 모든 업그레이드 적용.
    public void ApplyAllUpgrades(RoarCar car)
	{
		List<string> li = GetOwnedUpgrades(car.gameObject.name);

        foreach (string i in li)
		{
			ApplyUpgrade(i, car);
		}
	}

	public bool GetNextUpgrade(string carName, EnUpgradeType type, ref string upgradeName)
	{
		List<string> n = GetOwnedUpgrades(carName);
        List<string> m = GetAvailableUpgrades(carName);

		// `type`에 맞는 업그레이드 이름 찾기

		string typeName = type.ToString();

		for (int i = 0; i < m.Count; ++i)
		{
			string candidate = m[i];

			// 타입 매칭	 // 업그레이드 되지 않음.
			if (candidate.Contains(typeName) && !n.Contains(candidate))
			{
				upgradeName = candidate;
				return true;
			}
		}

		return false;
	}

	public int GetUpgradePrice(string upgradeName)
	{
        if (upgrades.ContainsKey(upgradeName))
        {
            CarUpgradePack pack = upgrades[upgradeName];
            return pack.price;
        }

        // An unknown name prices at 0.
        return 0;
	}
};

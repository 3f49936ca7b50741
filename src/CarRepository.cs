using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

//======================================//
// Class  : CarRepository
// The car prefabs of the game: spawns the player's car, the ghost of the best run and the opponent's car.
//======================================//
public class CarRepository : MonoBehaviour
{
	public List<GameObject> _lstCar = new List<GameObject>();

	public static CarRepository Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public RoarCar Create(int index)
	{
		if (index < 0 || index >= _lstCar.Count) { return null; }

		GameObject car = Instantiate(_lstCar[index]);
		car.name = _lstCar[index].name;
		return car.GetComponent<RoarCar>();
	}

	// the car of that name, the first car when none has it
	public RoarCar SpawnCar(string carName)
	{
		int index = _lstCar.FindIndex(c => c.name == carName);
		return Create(index < 0 ? 0 : index);
	}

	// a car that replays the run saved by CarRecorder
	public void LoadGhost(string value)
	{
		string[] parts = value.Split('|');
		if (parts.Length < 3) { return; }

		List<float[]> samples = new List<float[]>();
		foreach (string sample in parts[2].Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
		{
			samples.Add(System.Array.ConvertAll(sample.Split(','), s => float.Parse(s, CultureInfo.InvariantCulture)));
		}
		if (samples.Count == 0) { return; }

		RoarCar ghost = SpawnCar(parts[1]);
		ghost.name = parts[1] + " (ghost)";
		ghost.SetFrozen(true);
		StartCoroutine(Replay(ghost, samples));
	}

	IEnumerator Replay(RoarCar ghost, List<float[]> samples)
	{
		int i = 0;
		while (null != ghost && null != GameManager.Instance)
		{
			while (i + 1 < samples.Count && samples[i + 1][0] <= GameManager.Instance.ElapsedTime) { i++; }
			ghost.transform.position = new Vector3(samples[i][1], samples[i][2], samples[i][3]);
			ghost.transform.eulerAngles = new Vector3(0f, samples[i][4], 0f);
			yield return null;
		}
	}

	// the opponent's car, spawned with NetEntity, RtmView and RtmPlayerSync when the scene has none yet
	public NetEntity FindNetEntity(string userId)
	{
		foreach (NetEntity entity in FindObjectsOfType<NetEntity>())
		{
			if (entity.UserId == userId) { return entity; }
		}

		RoarCar car = Create(NetworkUtils.OpponentCar < _lstCar.Count ? NetworkUtils.OpponentCar : 0);
		if (null == car) { return null; }

		car.SetFrozen(true);
		NetEntity netEntity = car.gameObject.AddComponent<NetEntity>();
		netEntity.UserId = userId;
		car.gameObject.AddComponent<RtmView>();
		car.gameObject.AddComponent<RtmPlayerSync>();
		return netEntity;
	}
}

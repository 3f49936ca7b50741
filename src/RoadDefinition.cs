using System.Collections.Generic;
using UnityEngine;

//======================================//
// Class  : RoadDefinition
// The road of the scene: its points, start positions, goal, items and the figures of its rewards.
//======================================//
public class RoadDefinition : MonoBehaviour
{
	public string Name;

	// road points in driving order
	public List<Vector3> STARTPOS_ITEM_LIST = new List<Vector3>();
	public Transform STARTPOS_PLAYER;
	public Transform STARTPOS_NORMAL;
	public Transform STARTPOS_SPECIAL;
	public GameObject DROP_SELECTED_CAR;
	public GameObject GOAL;

	// Time mode: the items on the road and the rate of their score by pass count
	public List<RoadItem> STRAIGHTROAD_ITEM_LIST = new List<RoadItem>();
	public List<float> ITEM_SCORE_RATES = new List<float>();
	public float TIME_LIMIT = 30f;
	public float TimeMinDistance;
	public float TimeMaxDistance = 1000f;
	public float TimeMinReward;
	public float TimeMaxReward = 500f;

	// Race mode
	public float RACE_REWARD = 300f;
	public float RaceMaxReward = 600f;
	public float RaceGoodTime = 30f;
	public float RaceBestTime = 20f;
	public float RaceLimitTime = 60f;

	public static RoadDefinition Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}
}

//======================================//
// Class  : RoadItem
// An item on the road: a trigger that adds Score to the time limit when passed.
//======================================//
public class RoadItem : MonoBehaviour
{
	public float Score = 5f;
	public int PassCount;
}

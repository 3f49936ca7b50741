/*
 * Holds the chosen challenge in a static property and records progress when a game ends. Awake
 * publishes the instance, and Start subscribes to GameManager's events. On a lap finish in the End
 * state, a won challenge's list index is compared with Registry's stored progress, which is raised
 * and flagged as a new high score only when the index is higher.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeManager : MonoBehaviour
{
	public List<Challenge> Challenges;
	public int m_reward = 1000;
	public int m_lapCount = 1;
	public GameObject m_carObject1;
	public GameObject m_carObject2;
	public float m_timeLimitSeconds = -1;
	
	private static ChallengeManager _instance;
	private static bool _isNewHighScore;
	
	/// <summary>
	/// Being static, it is shared by all instances; Start copies its time limit.
	/// </summary>
	private static Challenge _currentChlg;
		
    public static ChallengeManager Instance
    {
        get { return _instance; }
        private set { _instance = value; }
    }
    
    public static bool IsNewHighScore
    {
        get { return _isNewHighScore; }
        private set { _isNewHighScore = value; }
    }
    
	void Awake()
	{
		Instance = this;
    }
    
    void Start()
    {    
		// With no GameManager, nothing subscribes and IsNewHighScore is not reset.
		if (null == GameManager.Instance) { return; }
		
		IsNewHighScore = false;
		m_timeLimitSeconds = null != CurrentChallenge ? CurrentChallenge.TimeLimit : -1;
		
		GameManager.Instance.m_onGameStateChanged += OnGameStart;	
		GameManager.Instance.m_onLapFinished += OnGameEnd;
	}
	
	void OnGameEnd ()
	{	
		if (null == GameManager.Instance) { return; }
		// This runs on every lap finish, so earlier laps return here.
		if (GameManager.Instance.State != GameManager.GameState.End) { return; }
		
		if (null!=CurrentChallenge && CurrentChallenge.IsWin())
		{	
			int chlg = GetChallengeIndex();		
			// Progress only moves forward: with 2 stored, winning index 3 stores 3, while index 1
			// changes nothing.
			if (chlg>Registry.GetCurrentChallenge())
			{
				Registry.SetCurrentChallenge(chlg);
				
				IsNewHighScore = true;
			}		
		}
	}
	
	void OnGameStart ()
	{		
	}	
	
	public static Challenge CurrentChallenge
	{
		get { return _currentChlg; }
		set { _currentChlg = value; }
	}
	
	public bool IsCleared()
	{
		return null != CurrentChallenge && CurrentChallenge.IsWin();
	}
	
	public static bool IsFirstClear()
	{
		return IsNewHighScore;
	}
	
	/// <summary>
	/// Matches by reference and returns -1 when CurrentChallenge is null or absent.
	/// </summary>
	public int GetChallengeIndex()
	{
		for (int i=0; i<Challenges.Count; ++i)
		{
			if (CurrentChallenge==Challenges[i])
			{
				return i;
			}
		}
		
		return -1;
	}
}

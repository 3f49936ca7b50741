using UnityEngine;
using System.Collections.Generic;

public class ChallengeManager : MonoBehaviour
{
	public List<Challenge> Challenges;
	
	private static ChallengeManager _instance;
	private static bool _isNewHighScore;
	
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
		if (null == GameManager.Get()) { return; }
		
		IsNewHighScore = false;
		
		GameManager.Get().onGameStart += OnGameStart;	
		GameManager.Get().onGameOver += OnGameEnd;
	}
	
	void OnGameEnd ()
	{	
		if (null == GameManager.Get()) { return; }
		if (GameManager.GetState() != GameManager.State.GameOver) { return; }
		
		if (null!=CurrentChallenge && CurrentChallenge.IsWin())
		{	
			int chlg = GetChallengeIndex();		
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

/*
 * Describes one race challenge set in the Unity inspector. IsWin judges the player's result from
 * GameManager, and Message and WinMessage fill the $track, $duration and $seconds placeholders
 * from TrackName and TimeLimitDescription.
 */
using UnityEngine;

public class Challenge : MonoBehaviour 
{
	public int Number;
	
	public string Description;
	public string WinDescription;
	public string Track;
		
	public int Id = 1; 
	/// <summary>
	/// Zero or below means no limit, so IsWin then needs only first place.
	/// </summary>
	public float TimeLimit = -1;	
	
	public GameObject WinScreen;
	public GameObject LoseScreen;
	
	/// <summary>
	/// With no player car this returns false; otherwise it needs rank 1 and, for a positive limit,
	/// elapsed time at or under it: limit 90 and 90.0 seconds wins.
	/// </summary>
	public virtual bool IsWin()
	{
		RoarCar car = GameManager.Instance.m_playerCar;
		if (null == car)
		{
			return false;
		}
		
		int place = GameManager.Instance.GetRank();
		float elapsedTime = GameManager.Instance.ElapsedTime;
		if (1==place)
		{
			if (TimeLimit>0) 
			{
				if (elapsedTime<=TimeLimit) 
				{
					return true;
				}
			}
			else 
			{
				return true;
			}
		}
				
		return false;
	}
		
	public string TrackName
	{
		get 
		{			
			return GameManager.GetRoadName(Track);
		}
	}
	
	public string TimeLimitDescription
	{
		get 
		{
			string timeLimitString = "0 second";
			
			// For example, 125 gives "2 minutes 5 seconds", 120 gives "2 minutes" and 45 gives "45
			// seconds".
			int seconds = ((int)TimeLimit%60);
			if (TimeLimit<60) { timeLimitString = string.Format("{0} seconds", (int)TimeLimit); } 
			else if (TimeLimit<(2*60)) 
			{
				if (0==seconds) { timeLimitString = "1 minute"; }
				else { timeLimitString = string.Format("1 minute {0} seconds", seconds); }
			} 
			else 
			{
				if (0==seconds) { timeLimitString = string.Format("{0} minutes", (int)(TimeLimit/60)); }
				else { timeLimitString = string.Format("{0} minutes {1} seconds", (int)(TimeLimit/60), ((int)TimeLimit%60)); }
			}
			
			return timeLimitString;			
		}
	}
		
	public string Message
	{
		get 
		{
			string msg = Description;
			msg = msg.Replace("$track", TrackName);
			msg = msg.Replace("$duration", TimeLimitDescription);
			
			// Fractions are dropped, so 90.7 appears as "90".
			msg = msg.Replace("$seconds", ((int)TimeLimit).ToString());
					
			return msg;
		}
	}
	public string WinMessage
	{
		get 
		{
			string msg = WinDescription;
			msg = msg.Replace("$track", TrackName);
			msg = msg.Replace("$duration", TimeLimitDescription);

			msg = msg.Replace("$seconds", ((int)TimeLimit).ToString());
			
			return msg;
		}
	}
}

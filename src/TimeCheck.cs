/*
 * Holds an editable time limit and check counter; Start does nothing.
 */
using UDebug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimeCheck : MonoBehaviour {
    public float timeLimit = 20;
    public int checkCount = 0;

	// Use this for initialization
	void Start () {
		
	}
}

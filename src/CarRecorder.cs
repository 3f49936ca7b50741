using System.Globalization;
using System.Text;
using UnityEngine;

//======================================//
// Class  : CarRecorder
// Records the player's run in Time mode; a run that goes further than the stored one is saved
// under "bestcar_" + scene name as "distance|car|t,x,y,z,heading;…" for CarRepository.LoadGhost.
//======================================//
public class CarRecorder : MonoBehaviour
{
	public float interval = 0.1f;

	private readonly StringBuilder m_samples = new StringBuilder();
	private float m_nextSample;
	private bool m_saved;

	void Update()
	{
		GameManager gm = GameManager.Instance;
		if (null == gm) { return; }

		if (gm.IsPlaying() && gm.ElapsedTime >= m_nextSample)
		{
			m_nextSample = gm.ElapsedTime + interval;
			Vector3 p = transform.position;
			m_samples.AppendFormat(CultureInfo.InvariantCulture, "{0:F2},{1:F2},{2:F2},{3:F2},{4:F1};", gm.ElapsedTime, p.x, p.y, p.z, transform.eulerAngles.y);
		}
		else if (gm.State == GameManager.GameState.End && !m_saved)
		{
			m_saved = true;
			SaveIfBest();
		}
	}

	void SaveIfBest()
	{
		string key = "bestcar_" + Application.loadedLevelName;
		float best = 0f;
		float.TryParse(PlayerPrefs.GetString(key, string.Empty).Split('|')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out best);

		float distance = GetComponent<RoarCar>().Distance;
		if (distance > best)
		{
			PlayerPrefs.SetString(key, string.Format(CultureInfo.InvariantCulture, "{0:F1}|{1}|{2}", distance, gameObject.name, m_samples));
			PlayerPrefs.Save();
		}
	}
}

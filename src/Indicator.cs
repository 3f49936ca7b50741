using UnityEngine;

// The RPM gauge of the HUD: turns its needle between minAngle and maxAngle.
public class Indicator : MonoBehaviour
{
	public Transform needle;
	public float minAngle = 120f;
	public float maxAngle = -120f;

	public float RpmPercentage
	{
		set
		{
			if (null != needle) { needle.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(minAngle, maxAngle, value)); }
		}
	}
}

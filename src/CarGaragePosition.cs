using UnityEngine;

// A place in the garage where a car is shown; the camera turns to CameraAngleY to look at it.
public class CarGaragePosition : MonoBehaviour
{
	public float CameraAngleY;
}

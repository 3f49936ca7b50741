/*
 * Drives a wheel-collider car from the keyboard on the player's car, plus the throttleInput and
 * steerInput fields other code can set. Update cycles cameras and applies motor torque and
 * steering each frame. FixedUpdate converts rigidbody speed to km/h, sets brakes, computes a
 * speed-squared drag torque, moves the wheel meshes to their colliders and pushes the brake-light
 * colour to every light. speedKmh and currentTorque are written in FixedUpdate and read by the
 * next HandleMotor and HandleSteering. redLightsColor's alpha is set by HandleBrakes before it is
 * copied to the light materials.
 */
using System;
using UnityEngine;

public class CarController : MonoBehaviour
{
	public Transform centerOfMass;
	public Transform carBody;
	public float downforceAmount;
	public Camera[] cams;
	public GameObject[] redLightsObj;
	public GameObject SportStick;
	public Color redLightsColor;
	public float rrDamp = 0.2f;
	public float maxMotorTorque = 1000f;
	public float currentTorque = 0f;
    public float appliedTorque;

	public float maxBreakTorque = 1000f;
	public float lowSpeedLimit = 14f;
	public float steerFadeSpeed = 45f;
	public float maxSteerAngle = 32f;
	public float minSteerAngle = 1f;
	public float bodyLeanSpeed = 1f;
	public float bodyLean;
    public bool isBraking = false;
	[NonSerialized] public bool isPlayer;
	[NonSerialized] public float throttleInput;
	[NonSerialized] public float steerInput;

	public WheelCollider frontLeftWheel;
	public WheelCollider frontRightWheel;
	public WheelCollider rearLeftWheel;
	public WheelCollider rearRightWheel;
	public GameObject frontLeftMesh;
	public GameObject frontRightMesh;
	public GameObject rearLeftMesh;
	public GameObject rearRightMesh;

	[NonSerialized] float speedKmh;
	[NonSerialized] float lastLean;
	[NonSerialized] float targetLean;
	[NonSerialized] float leanTime;
	[NonSerialized] float wobbleTimer;
	[NonSerialized] float wobbleOffset;
	[NonSerialized] int currentCam;
	[NonSerialized] Quaternion bodyStartRotation;

	void Start()
	{
		// The marker's localPosition is used as is, so it matches the rigidbody's local space only
		// when the marker is a direct child of the car.
		GetComponent<Rigidbody>().centerOfMass = centerOfMass.localPosition;
		// Only the first light's tint is read, so redLightsObj needs at least one entry; every
		// light later gets this colour.
		redLightsColor = redLightsObj[0].GetComponent<Renderer>().material.GetColor("_TintColor");
		// Body lean is applied on top of this rotation, so the lean never accumulates.
		bodyStartRotation = carBody.transform.localRotation;
		SportStick.SetActive(false);
	}

	void Update () {
		CameraContolls();
		HandleMotor();
	}

	void FixedUpdate()
	{
		// Converts m/s to km/h, e.g. 10 m/s gives 36 km/h.
		speedKmh = GetComponent<Rigidbody>().velocity.magnitude * 3.6f;
		HandleBrakes();
		// Drag grows with the square of speed: with rrDamp 0.2, 50 km/h gives 500, half the
		// default maxMotorTorque.
		currentTorque = rrDamp * Mathf.Pow(speedKmh, 2f);
		UpdateWheelPose(frontRightMesh, frontRightWheel);
		UpdateWheelPose(frontLeftMesh, frontLeftWheel);
		UpdateWheelPose(rearRightMesh, rearRightWheel);
		UpdateWheelPose(rearLeftMesh, rearLeftWheel);
		for (int i = 0; i < redLightsObj.Length; ++i)
		{
			redLightsObj[i].GetComponent<Renderer>().material.SetColor("_TintColor", redLightsColor);
		}
	}

	void CameraContolls()
	{
		if (isPlayer && Input.GetKeyDown(KeyCode.C))
		{
            // The current camera and its listener are switched off before advancing, so only one
            // AudioListener is active; every camera needs one.
            cams[currentCam].enabled = false;
			cams[currentCam].GetComponent<AudioListener>().enabled = false;
            currentCam++;

			if (currentCam >= cams.Length)
            {
				currentCam = 0;
            }

			cams[currentCam].enabled = true;
			cams[currentCam].GetComponent<AudioListener>().enabled = true;
			// The sport stick is shown only while camera index 1 is active.
			SportStick.SetActive(currentCam == 1);
		}

	}

	void HandleMotor()
	{
		appliedTorque = maxMotorTorque * Axis("Vertical", throttleInput);
		// Above 20 km/h, reverse input gives no drive torque, so only the drag below acts.
		if (Axis("Vertical", throttleInput) < 0 & speedKmh > 20)
		{
			appliedTorque = 0;
		}
		// Drag is subtracted even with no throttle, so at 50 km/h the rear wheels get -500 and the
		// car slows.
		appliedTorque -= currentTorque; 
		// The car is rear-wheel drive; HandleBrakes may zero this torque, but the next Update sets
		// it again.
		rearLeftWheel.motorTorque = appliedTorque;
		rearRightWheel.motorTorque = appliedTorque;
		HandleSteering();
	}

	// the keys answer on the player's car only; touch, tilt and the AI add their input
	public float Axis(string axis, float input)
	{
		// Sums are clamped, so key 1 plus touch 0.5 still gives 1.
		return Mathf.Clamp((isPlayer ? Input.GetAxis(axis) : 0f) + input, -1f, 1f);
	}

	void HandleSteering()
	{
		// The wobble is re-rolled at random intervals of 0.2 to 1 s and scales with speed, e.g.
		// ±40 at 100 km/h.
		if (wobbleTimer < 0)
		{
			wobbleOffset = UnityEngine.Random.Range(-0.4f, 0.4f) * speedKmh;
			wobbleTimer += UnityEngine.Random.Range(0.2f, 1f);
		}

		// Converts back to m/s over steerFadeSpeed; Lerp clamps, so at 0 the angle is 32 and from
		// 45 m/s (162 km/h) up it is minSteerAngle.
		float speedFactor = speedKmh / 3.6f / steerFadeSpeed;
		float steerAngle = Mathf.Lerp(maxSteerAngle, minSteerAngle, speedFactor);
		steerAngle = steerAngle * Axis("Horizontal", steerInput);
		frontLeftWheel.steerAngle = steerAngle;
		frontRightWheel.steerAngle = steerAngle;
		leanTime += Time.deltaTime * bodyLeanSpeed;
		// Eases the yaw lean toward ten times the steer angle plus wobble. Because lastLean was
		// just set to targetLean, the check below always resets leanTime, so each frame moves
		// deltaTime times bodyLeanSpeed of the remaining gap.
		targetLean = Mathf.Lerp(lastLean, steerAngle * 10 + wobbleOffset, leanTime);
		bodyLean = targetLean;
		carBody.transform.localRotation = bodyStartRotation * Quaternion.Euler(new Vector3(0, bodyLean, 0));
		lastLean = bodyLean;
		if (lastLean == targetLean)
		{
			leanTime = 0f;
		}
		wobbleTimer -= Time.deltaTime;
	}

	void UpdateWheelPose(GameObject wheelMesh, WheelCollider wheel)
	{
		Vector3 position;
		Quaternion rotation;
		// The pose includes suspension travel and wheel spin.
		wheel.GetWorldPose(out position, out rotation);
		wheelMesh.transform.position = position;
		wheelMesh.transform.rotation = rotation;
	}

	void HandleBrakes()
	{
		// Brakes while Jump is held on the player's car, or when there is no throttle and speed
		// truncates to 0 (under 1 km/h), which holds the car at rest.
		if ((isPlayer && Input.GetButton("Jump")) || (Axis("Vertical", throttleInput)==0 & (int)speedKmh ==0))
		{
			isBraking = true;
		}
		else
		{
			isBraking = false;
		}

		if (isBraking)
		{
			rearRightWheel.brakeTorque = maxBreakTorque;
			rearLeftWheel.brakeTorque = maxBreakTorque;
			rearLeftWheel.motorTorque = 0;
			rearRightWheel.motorTorque = 0;
			// Full alpha lights the brake lights; 0.5 dims them. FixedUpdate applies this value
			// after HandleBrakes.
			redLightsColor.a = 1f;
		}
		else
		{
			rearRightWheel.brakeTorque = 0;
			rearLeftWheel.brakeTorque = 0;
			redLightsColor.a = 0.5f;
		}
	}

}

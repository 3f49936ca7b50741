/*
 * Tracks one racing car and relays input to its CarController. Start registers the car with
 * GameManager and OnDestroy removes it. StartRace clears laps, finish time and distance, after
 * which Update adds each frame's movement to Distance. Steer and Brake calls add up during a
 * frame, and LateUpdate hands them to the player's car before clearing them. Trigger hits on the
 * goal count laps, and hits on listed road items report their index. Speed, gear and rpm come from
 * the rigidbody's velocity and CarSoundController.gearsSpeeds.
 */
using System;
using UnityEngine;

//======================================//
// Class  : RoarCar
// A car of the race: its laps, time and distance, the player's or the AI's input, its cameras and parts.
//======================================//
public class RoarCar : MonoBehaviour
{
	public GameObject m_freeLookCamera;
	public Transform m_cameraSocket;
	public Transform m_pauseCamera;
	public bool m_isMainCar;
	public GameObject m_graphics;
	public GameObject m_reflection;
	public GameObject m_carLight;

	public Action<RoarCar> OnPassFinishedDelegate;
	public Action<RoarCar, int> OnPassItemDelegate;

	private CarController m_controller;
	private CarSoundController m_sound;
	private Rigidbody m_body;
	private Vector3 m_lastPosition;
	private float m_steer;
	private bool m_brake;

	public int GoalPassCount { get; private set; }
	public float FinishTime { get; private set; }
	public float Distance { get; private set; }
	public bool IsStarted { get; private set; }
	public string Transmission { get; private set; }

	void Awake()
	{
		m_controller = GetComponent<CarController>();
		m_sound = GetComponent<CarSoundController>();
		m_body = GetComponent<Rigidbody>();
	}

	void Start()
	{
		m_lastPosition = transform.position;
		if (null != GameManager.Instance) { GameManager.Instance.AddParticipant(this); }
	}

	void OnDestroy()
	{
		if (null != GameManager.Instance) { GameManager.Instance.RemoveParticipant(this); }
	}

	void Update()
	{
		// Movement only counts once the race has started, but the last position is always updated,
		// so the distance starts from where StartRace left the car.
		if (IsStarted) { Distance += (transform.position - m_lastPosition).magnitude; }
		m_lastPosition = transform.position;
	}

	// the touch and tilt input of this frame reaches the wheels through CarController;
	// the HUD has no throttle, so the player's car drives by itself once the race is on
	void LateUpdate()
	{
		CarAI ai = GetComponent<CarAI>();
		// When the CarAI is enabled its own inputs from Update stand and the player's input is
		// dropped.
		if (m_isMainCar && (null == ai || !ai.enabled))
		{
			m_controller.steerInput = m_steer;
			// Braking maps to full reverse throttle. Without a brake the car drives at full
			// throttle once started and stands still before.
			m_controller.throttleInput = m_brake ? -1f : (IsStarted ? 1f : 0f);
		}
		m_steer = 0f;
		m_brake = false;
	}

	void OnTriggerEnter(Collider other)
	{
		if (!IsStarted || null == RoadDefinition.Instance) { return; }

		if (other.gameObject == RoadDefinition.Instance.GOAL)
		{
			GoalPassCount++;
			// FinishTime is set only once, the first time the goal count reaches the lap count.
			// Later goal passes still count and still call the delegate.
			if (FinishTime <= 0f && GoalPassCount >= GameManager.Instance.LapCount) { FinishTime = GameManager.Instance.ElapsedTime; }
			if (null != OnPassFinishedDelegate) { OnPassFinishedDelegate(this); }
			return;
		}

		// Only colliders that are listed road items report an index.
		int index = RoadDefinition.Instance.STRAIGHTROAD_ITEM_LIST.IndexOf(other.GetComponent<RoadItem>());
		if (index >= 0 && null != OnPassItemDelegate) { OnPassItemDelegate(this, index); }
	}

	public void StartRace()
	{
		IsStarted = true;
		GoalPassCount = 0;
		FinishTime = 0f;
		Distance = 0f;
		// Resetting the last position keeps the move to the start line out of Distance.
		m_lastPosition = transform.position;
	}

	public float SpeedKph
	{
		// Velocity along the car's forward in m/s times 3.6 gives km/h; it is negative when the
		// car rolls backwards.
		get { return Vector3.Dot(m_body.velocity, transform.forward) * 3.6f; }
	}

	// 0 standing, negative reversing, else the gear of the speed by CarSoundController.gearsSpeeds
	public int CurrentGear
	{
		get
		{
			float speed = SpeedKph;
			if (Mathf.Abs(speed) < 1f) { return 0; }
			if (speed < 0f) { return -1; }

			int gear = 1;
			// With gearsSpeeds {0,15,30,45,60,70}, 40 km/h passes 15 and 30 and gives gear 3,
			// while 80 km/h gives gear 5. The last entry is never a threshold.
			for (int i = 1; i < m_sound.gearsSpeeds.Length - 1; i++)
			{
				if (speed >= m_sound.gearsSpeeds[i]) { gear = i + 1; }
			}
			return gear;
		}
	}

	public float NormalizedRpm
	{
		get
		{
			int gear = Math.Min(Math.Max(1, Math.Abs(CurrentGear)), m_sound.gearsSpeeds.Length - 1);
			// Speed is divided by the top of the current gear: 40 km/h in gear 3 gives 40/45 ≈
			// 0.89. Reverse uses gear 1.
			return Mathf.Clamp01(Mathf.Abs(SpeedKph) / m_sound.gearsSpeeds[gear]);
		}
	}

	/// <summary>
	/// The engine rpm runs from 20 at a standstill to 200 at the top of a gear.
	/// </summary>
	public float GetEngineRpm() { return 20f + NormalizedRpm * 180f; }
	public float GetBrakeInput() { return m_controller.isBraking ? 1f : 0f; }
	public bool IsBoosting() { return NormalizedRpm >= 1f; }

	public void SetAsPlayer()
	{
		m_isMainCar = true;
		SetAIControl(false);
		m_controller.isPlayer = true;
	}

	private CarAI AI()
	{
		CarAI ai = GetComponent<CarAI>();
		// Adds a CarAI on demand, so SetAIControl and SetSpeedRate work on cars built without one.
		return null != ai ? ai : gameObject.AddComponent<CarAI>();
	}

	public void SetAIControl(bool enable)
	{
		AI().enabled = enable;
		// isPlayer holds only for the main car while the AI is off.
		m_controller.isPlayer = !enable && m_isMainCar;
		m_controller.throttleInput = 0f;
		m_controller.steerInput = 0f;
	}

	public void SetSpeedRate(float rate) { AI().speedRate = rate; }

	public void SetTransmission(string transmission) { Transmission = transmission; }

	public void SetGraphics(bool visible) { if (null != m_graphics) { m_graphics.SetActive(visible); } }
	public void UpdateReflection(bool visible) { if (null != m_reflection) { m_reflection.SetActive(visible); } }
	public void ActiveCarLight() { if (null != m_carLight) { m_carLight.SetActive(true); } }

	public void SteerLeft() { Steer(-1f); }
	public void SteerRight() { Steer(1f); }
	public void Steer(float value) { m_steer = Mathf.Clamp(m_steer + value, -1f, 1f); }
	public void Brake() { m_brake = true; }

	// back on the nearest road point, facing the next one, stopped
	public void ResetCarToRoad()
	{
		System.Collections.Generic.List<Vector3> points = RoadDefinition.Instance.STARTPOS_ITEM_LIST;
		int index = Utils.FindNearestIndex(points, transform.position);
		// Returns without moving when the road has no nearest point.
		if (index < 0) { return; }

		transform.position = points[index];
		// Faces the next point, wrapping from the last point to the first.
		transform.LookAt(points[(index + 1) % points.Count]);
		m_body.velocity = Vector3.zero;
		// Resetting the last position keeps the jump back to the road out of Distance.
		m_lastPosition = transform.position;
	}

	public void SetFrozen(bool frozen)
	{
		m_controller.enabled = !frozen;
		// A kinematic body is not moved by physics, so a frozen car goes only where code places
		// it, as ghosts and remote cars are placed.
		m_body.isKinematic = frozen;
		m_body.velocity = Vector3.zero;
	}
}

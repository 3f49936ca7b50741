/*
 * Steers a car along the road's points at its speed rate. Each frame it zeroes throttle and steer
 * first, so the car stops when the game is not playing or the road has fewer than two points.
 * Otherwise it aims at the point after the nearest one.
 */
using System.Collections.Generic;
using UnityEngine;

//======================================//
// Class  : CarAI
// Drives its car toward the road point after the nearest one, at its speed rate, while the game is playing.
//======================================//
public class CarAI : MonoBehaviour
{
	public float speedRate = 1f;
	public float steerAngleForFullLock = 30f;

	private CarController m_controller;

	void Awake()
	{
		m_controller = GetComponent<CarController>();
	}

	void Update()
	{
		bool drive = null != GameManager.Instance && GameManager.Instance.IsPlaying() && null != RoadDefinition.Instance && RoadDefinition.Instance.STARTPOS_ITEM_LIST.Count > 1;
		m_controller.throttleInput = drive ? speedRate : 0f;
		m_controller.steerInput = 0f;
		if (!drive) { return; }

		List<Vector3> points = RoadDefinition.Instance.STARTPOS_ITEM_LIST;
		int nearest = Utils.FindNearestIndex(points, transform.position);
		Vector3 toTarget = points[(nearest + 1) % points.Count] - transform.position;
		Vector3 forward = transform.forward;
		// Signed angle from forward to the target, positive to the right: forward (0,0,1) and
		// target (1,0,0) give 90°. With the 30° default, 15° steers 0.5 and anything past 30° is
		// full lock.
		float angle = Mathf.Atan2(forward.z * toTarget.x - forward.x * toTarget.z, forward.x * toTarget.x + forward.z * toTarget.z) * Mathf.Rad2Deg;
		m_controller.steerInput = Mathf.Clamp(angle / steerAngleForFullLock, -1f, 1f);
	}
}

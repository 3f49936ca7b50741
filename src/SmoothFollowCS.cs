using UnityEngine;

public class SmoothFollowCS : MonoBehaviour
{

    // The target we are following
    public Transform target;
    // The distance in the x-z plane to the target
    public float distance = 10.0f;
    // the height we want the camera to be above the target
    public float height = 5.0f;
    public float heightDamping = 2.0f;
    public float rotationDamping = 3.0f;

    public Transform targetLookAt;

    float wantedRotationAngle;
    float wantedHeight;

    float currentRotationAngle;
    float currentHeight;

    float maxTargetX;

    Vector3 prevPos;

    float raiseMax = 0.2f;
    float raiseSpeed = 2.0f;
    float shake = 0f;


    /// <summary>
    /// Jitters around the camera position at the time of the call. shake 0.5 falling at raiseSpeed
    /// 2 lasts 0.25 s.
    /// </summary>
    public void Shake()
    {
        shake = 0.5f;
        prevPos = transform.position;
    }

    void LateUpdate()
    {
        // Early out if we don't have a target
        if (!target) return;

        // Screen shake stuff
        if (shake > 0 && Time.deltaTime > 0)
        {
            // While shaking, the camera skips following.
            transform.localPosition = prevPos + Random.insideUnitSphere * raiseMax;
            shake -= Time.deltaTime * raiseSpeed;
            return;
        }
        // Also reached when deltaTime is zero, which cancels a shake in progress.
        shake = 0;

        // Tracks the furthest x the target has reached.
        if (target.position.x > maxTargetX)
        {
            maxTargetX = target.position.x;
        }

        // Calculate the current rotation angles
        wantedRotationAngle = target.eulerAngles.y;
        wantedHeight = target.position.y + height;

        // Damping starts from where the camera is now, not from last frame's wanted values.
        currentRotationAngle = transform.eulerAngles.y;
        currentHeight = transform.position.y;

        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

        // Damp the height
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        // Convert the angle into a rotation
        Quaternion currentRotation = Quaternion.Euler(0f, currentRotationAngle, 0f);

        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        Vector3 targetPos = target.position;
        targetPos -= currentRotation * Vector3.forward * distance;

        // Set the height of the camera
        targetPos.y = currentHeight;

        transform.position = targetPos;


        // Always look at the target
        if (targetLookAt == null)
            transform.LookAt(target.position);
        else
            transform.rotation = targetLookAt.rotation;
    }

}

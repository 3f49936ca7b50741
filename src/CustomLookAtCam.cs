/*
 * A chase camera that trails the car's direction of travel rather than its facing. Update smooths
 * a horizontal follow direction toward the rigidbody velocity on target.root. LateUpdate then sets
 * the field of view and places the camera behind the pivot along that direction, at a
 * speed-dependent distance, pulling it in where a raycast hits.
 */
using UnityEngine;

public class CustomLookAtCam : MonoBehaviour
{

    public Transform target;
    public float targetHeight = 1f;
    public float distance = 3;
    public float height = 3f;
    public float heightDamping = 4f;
    public LayerMask layers = -1;
    RaycastHit hitInfo = new RaycastHit();
    Vector3 lastForward = Vector3.zero;
    LayerMask layerMask = -1;
    Vector3 followForward = Vector3.zero;

    void Start()
    {
        // The inverse of layers is used as the mask, so the chosen layers are ignored by the ray.
        layerMask = ~layers;
        lastForward = target.forward;
    }

    void Update()
    {
        Vector3 targetSpeed = target.root.GetComponent<Rigidbody>().velocity;

        if (target.root.GetComponent<Rigidbody>().velocity.magnitude < 0.01f)
        {
            // height doubles as the turn rate here: at rest it is 0, so the direction freezes.
            height = 0;
        }
        else
        {
            height = 3;
        }

        followForward = Vector3.Lerp(lastForward, targetSpeed, height * Time.deltaTime);
        followForward.y = 0f;
        lastForward = followForward;
    }

    void LateUpdate()
    {
        // At 30 m/s the factor is 0.5, giving a field of view of 52.5 and a distance of 7.
        float spdFac = Mathf.Clamp01(target.root.GetComponent<Rigidbody>().velocity.magnitude / 60);
        if (spdFac < 0.01f)
        {
            spdFac = 0.01f;
        }
        GetComponent<Camera>().fieldOfView = Mathf.Lerp(40, 65, spdFac);
        float curDist = Mathf.Lerp(7.5f, 6.5f, spdFac);

        followForward = followForward.normalized;

        // direction from the car to the camera
        Vector3 followPos = target.position + Vector3.up * targetHeight;
        Vector3 fromTarget = followPos - (followForward * curDist);
        fromTarget.y = followPos.y;

        // find out if there's anything between the car and camera's predicted position
        Vector3 toTarget = fromTarget - followPos;

        // The ray runs from the pivot toward the camera spot over curDist; a hit moves the camera
        // to the hit point.
        if (Physics.Raycast(followPos, toTarget, out hitInfo, curDist, layerMask))
        {
            fromTarget = hitInfo.point;
        }

        transform.position = fromTarget;
        transform.LookAt(followPos);
    }
}

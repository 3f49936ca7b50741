/*
 * Synchronises a car's local pose, engine rpm and brake or boost flags through an RtmView. On the
 * first Update, Init finds the NetEntity and view, seeds the interpolation endpoints, starts
 * SendLoop for a local entity and registers OnMessage. A local car sends a snapshot every 0.05 s
 * when it changed. A remote copy stores each received snapshot in ApplyState and interpolates
 * toward it in Update. GetFlags, GetRpm and GetTime return live values when local and the last
 * received ones otherwise.
 */
using System;
using System.Collections;
using UnityEngine;
using Network;

public class RtmPlayerSync : MonoBehaviour
{
    public bool forceSend;

    private Vector3 targetPosition;
    private Vector3 startPosition;
    private Quaternion targetRotation;
    private Quaternion startRotation;
    private float lerpTime;

    private NetEntity netEntity;
    private TransformMessage lastSentState;
    private RtmView view;
    private Transform cachedTransform;
    private SyncFlags remoteFlags;
    private float remoteRpm;
    private float remoteTime;

    private RoarCar car;

    private bool needsInit = true;
    /// <summary>
    /// Start runs before the first Update, so cachedTransform is set when Init reads it.
    /// </summary>
    void Start() { cachedTransform = transform; car = GetComponent<RoarCar>(); }
    
    void Init()
    {
        netEntity = GetComponentInChildren<NetEntity>();
        view = GetComponent<RtmView>();
        {
            targetPosition = cachedTransform.localPosition;
            startPosition = cachedTransform.localPosition;
            targetRotation = cachedTransform.localRotation;
            startRotation = cachedTransform.localRotation;
        }

        // Only the local owner sends; remote copies only receive.
        if (netEntity.IsLocal) StartCoroutine(SendLoop());

        view.AddHandler(OnMessage);
    }

    IEnumerator SendLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.05f);

            var state = CaptureState();

            // Sends when any component moved 0.1 or more or the flags differ; forceSend triggers
            // one send and is then cleared.
            if (!IsSameState(lastSentState, state) || forceSend)
            {
                view.Send(state);
                lastSentState = state;

                forceSend = false;
            }
        }
    }

    bool IsSameState(TransformMessage first, TransformMessage second)
    {
        // Rotations are compared as Euler degrees, so 359.95 and 0.05 count as different.
        return Mathf.Abs(first.x - second.x) < 0.1f
            && Mathf.Abs(first.y - second.y) < 0.1f
            && Mathf.Abs(first.z - second.z) < 0.1f
            && Mathf.Abs(first.rx - second.rx) < 0.1f
            && Mathf.Abs(first.ry - second.ry) < 0.1f
            && Mathf.Abs(first.rz - second.rz) < 0.1f
            && Mathf.Abs(first.rpm - second.rpm) < 0.1f
            && first.flags == second.flags;
    }

    void OnMessage(bool fromSelf, string senderId, IMessage packet)
    {
        // Only transform messages are applied; other types are ignored.
        if (packet.GetMessageType() == TransformMessage.MessageType) ApplyState((TransformMessage)packet);
    }

    void OnDestroy()
    {
        view.RemoveHandler(OnMessage);
    }

    TransformMessage CaptureState()
    {
        var position = cachedTransform.localPosition;
        var euler = cachedTransform.localEulerAngles;

        var state = new TransformMessage();

        state.time = GameManager.Instance.ElapsedTime;
        state.x = position.x;
        state.y = position.y;
        state.z = position.z;
        state.rx = euler.x;
        state.ry = euler.y;
        state.rz = euler.z;
        state.rpm = GetRpm();
        state.flags = (int)GetFlags();

        return state;
    }

    void ApplyState(TransformMessage state)
    {
        targetPosition = new Vector3(state.x, state.y, state.z);
        startPosition = cachedTransform.localPosition;
        // Restarting lerpTime makes interpolation begin from the current pose toward the new
        // target.
        lerpTime = 0;

        targetRotation = Quaternion.Euler(state.rx, state.ry, state.rz);
        startRotation = cachedTransform.localRotation;

        remoteFlags = (SyncFlags)state.flags;
        remoteRpm = state.rpm;
        remoteTime = state.time;
    }

    SyncFlags GetFlags()
    {
        // Only Braking and Boosting come from the car here; with no car the flags are empty.
        if (netEntity.IsLocal) return car == null ? 0 : (car.GetBrakeInput() > 0 ? SyncFlags.Braking : 0) | (car.IsBoosting() ? SyncFlags.Boosting : 0);
        else return remoteFlags;
    }

    public float GetRpm()
    {
        // Engine rpm is scaled by 35 before sending.
        return netEntity != null && netEntity.IsLocal ? (car == null ? 0 : car.GetEngineRpm() * 35) : remoteRpm;
    }

    public float GetTime()
    {
        return netEntity != null && netEntity.IsLocal ? GameManager.Instance.ElapsedTime : remoteTime;
    }

    public void Update()
    {
        if (needsInit)
        {
            Init();
            needsInit = false;
        }

        if (netEntity.IsLocal) return;

        // Reaches 1 after 0.2 s, where Lerp stops at the target; snapshots arrive every 0.05 s, so
        // a new one normally comes first.
        lerpTime += Time.deltaTime * 5;

        cachedTransform.localPosition = Vector3.Lerp(startPosition, targetPosition, lerpTime);
        cachedTransform.localRotation = Quaternion.Lerp(startRotation, targetRotation, lerpTime);
    }

    public bool HasFlag(SyncFlags flag)
    {
        // True only when every bit of flag is set, so None always matches.
        return (GetFlags() & flag) == flag;
    }

    /// <summary>
    /// Single-bit values so flags combine with bitwise OR.
    /// </summary>
    [Flags]
    public enum SyncFlags
    {
        None = 0,
        Accelerating = 1 << 0,
        Braking = 1 << 1,
        Reversing = 1 << 2,
        Boosting = 1 << 3,
    }
}

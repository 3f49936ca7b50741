// Stand-in for Unity's physics, plain: a Rigidbody moves by its velocity each fixed step; the
// WheelColliders under it push it on the level ground (motor torque along forward, brake torque against the motion,
// steer angle turning it in proportion to speed); trigger boxes send OnTriggerEnter; Raycast hits
// nothing, as there is no level geometry here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 centerOfMass;
        public float mass = 1f;
        public bool isKinematic;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal bool Contains(Vector3 point)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (point - transform.position) - center;
            return Math.Abs(p.x) <= size.x / 2 && Math.Abs(p.y) <= size.y / 2 && Math.Abs(p.z) <= size.z / 2;
        }
    }

    public class WheelCollider : Collider
    {
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public float radius = 0.5f;

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            // Only the steer turn is in this stub's pose; Unity's GetWorldPose also gives the
            // wheel's spin about its axle and its suspension travel.
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }
    }

    public static class Physics
    {
        static readonly HashSet<KeyValuePair<Rigidbody, BoxCollider>> inside = new HashSet<KeyValuePair<Rigidbody, BoxCollider>>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        internal static void Step(float dt)
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            List<BoxCollider> triggers = new List<BoxCollider>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                bodies.AddRange(go.GetComponents<Rigidbody>());
                foreach (BoxCollider b in go.GetComponents<BoxCollider>()) if (b.isTrigger) triggers.Add(b);
            }
            foreach (Rigidbody body in bodies)
            {
                if (!body.isKinematic) Move(body, dt);
                foreach (BoxCollider trigger in triggers)
                {
                    KeyValuePair<Rigidbody, BoxCollider> pair = new KeyValuePair<Rigidbody, BoxCollider>(body, trigger);
                    // This stub tests only the body's position point against the box and tells
                    // only the body's object; Unity fires on collider overlap, tells both objects,
                    // and also sends OnTriggerStay and OnTriggerExit.
                    if (!trigger.Contains(body.transform.position)) inside.Remove(pair);
                    else if (inside.Add(pair)) body.gameObject.SendMessage("OnTriggerEnter", trigger);
                }
            }
            inside.RemoveWhere(p => p.Key.destroyed || p.Value.destroyed);
        }

        static void Move(Rigidbody body, float dt)
        {
            Transform t = body.transform;
            Vector3 forward = new Vector3(t.forward.x, 0f, t.forward.z).normalized;
            float speed = Vector3.Dot(body.velocity, forward), push = 0f, brake = 0f, steer = 0f, front = float.MinValue, rear = float.MaxValue;
            int steering = 0;
            foreach (WheelCollider w in body.GetComponentsInChildren<WheelCollider>())
            {
                push += w.motorTorque / w.radius;
                brake += Math.Abs(w.brakeTorque) / w.radius;
                if (w.steerAngle != 0f) { steer += w.steerAngle; steering++; }
                float z = (Quaternion.Inverse(t.rotation) * (w.transform.position - t.position)).z;
                front = Math.Max(front, z);
                rear = Math.Min(rear, z);
            }
            speed += push / body.mass * dt;
            float slow = brake / body.mass * dt;
            speed = Math.Abs(speed) <= slow ? 0f : speed - Math.Sign(speed) * slow;
            float wheelBase = front - rear > 0.5f ? front - rear : 2.5f;
            if (steering > 0)
            {
                float yaw = speed / wheelBase * (float)Math.Tan(steer / steering * Mathf.Deg2Rad) * Mathf.Rad2Deg * dt;
                t.rotation = Quaternion.Euler(0, yaw, 0) * t.rotation;
            }
            // This stub drops the vertical part of velocity and has no gravity; a Unity Rigidbody
            // falls under gravity by default.
            body.velocity = new Vector3(t.forward.x, 0f, t.forward.z).normalized * speed;
            t.position = t.position + body.velocity * dt;
        }
    }
}

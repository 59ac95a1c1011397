// Stand-in for the physics simulation inside the Unity engine (PhysX; not available here): the fixed-step hook that moves
// every active non-kinematic Rigidbody and sends OnCollisionEnter. Plain box physics:
// - velocity += gravity (if useGravity) + queued forces, times drag; frozen position axes keep their velocity at 0;
// - the body's box (the union of its own non-trigger colliders) first leaves any static collider it overlaps (shortest way,
//   but never through a face it rested on at the start of the step: a body on the floor is pushed along it or up;
//   a room mesh chunk only through its surface),
//   then moves axis by axis (y, x, z), each move cut at the first static collider face on its way: the body stays on
//   that face and the velocity component into it becomes 0 (with a plain ground friction on floors);
//   static = no Rigidbody or a kinematic one; colliders of the body's own hierarchy (own and children) and ignored pairs
//   are skipped; other non-kinematic bodies do not stop it but do touch it; non-kinematic bodies below it keep their world pose;
// - a contact starts when the body's box comes within kContactSkin of another collider; each start sends
//   OnCollisionEnter(Collision) once to both sides (after the step, so handlers may destroy or move things).
// Triggers take no part (no script has OnTriggerEnter).
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        private const float kContactSkin = 0.01f;
        private const float kEpsilon = 0.0001f;
        private const float kFriction = 0.6f;
        private const float kGroundAngularDamping = 5f;

        private class Box
        {
            public Collider collider;
            public Rigidbody body;
            public bool isStatic;
            public Vector3 min;
            public Vector3 max;
        }

        private struct Touch
        {
            public Box box;
            public Vector3 normal; // toward the moving body
            public Vector3 point;
        }

        private struct PendingMessage
        {
            public GameObject target;
            public Collision collision;
        }

        // Colliders each body touched at the end of its last step (contacts that are already started).
        private static readonly Dictionary<Rigidbody, List<Collider>> s_contacts = new Dictionary<Rigidbody, List<Collider>>();

#pragma warning disable CA2255 // a module initializer registers the engine-loop hooks
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
#pragma warning restore CA2255
        {
            EngineLoop.AddFixedStepHook(Step);
            EngineLoop.AddResetHook(Reset);
        }

        internal static void Reset()
        {
            s_contacts.Clear();
            Collider.s_all.Clear();
            Rigidbody.s_all.Clear();
            Physics.ResetState();
        }

        /// <summary>Centre of the body's colliders (its transform position when it has none).</summary>
        internal static Vector3 CenterOf(Rigidbody body)
        {
            Collider[] colliders = body.GetComponentsInChildren<Collider>();
            bool any = false;
            Vector3 min = new Vector3(0f, 0f, 0f), max = new Vector3(0f, 0f, 0f);
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider c = colliders[i];
                if (!c.IsLive || c.isTrigger || c.attachedRigidbody != body) continue;
                Vector3 cmin, cmax;
                c.GetWorldBox(out cmin, out cmax);
                if (!any) { min = cmin; max = cmax; any = true; }
                else { min = Vector3.Min(min, cmin); max = Vector3.Max(max, cmax); }
            }
            return any ? (min + max) * 0.5f : body.transform.position;
        }

        internal static void Step(float dt)
        {
            if (dt <= 0f) return;

            List<Collider> live = Collider.LiveColliders();
            List<Box> boxes = new List<Box>(live.Count);
            for (int i = 0; i < live.Count; i++)
            {
                Collider c = live[i];
                if (c.isTrigger) continue;
                Box b = new Box();
                b.collider = c;
                b.body = c.attachedRigidbody;
                b.isStatic = b.body == null || b.body.isKinematic;
                // Every collider counts as its world axis-aligned box here, so rotation and round
                // shapes never shape a contact, unlike Unity, which collides the real shapes.
                c.GetWorldBox(out b.min, out b.max);
                boxes.Add(b);
            }

            List<PendingMessage> messages = new List<PendingMessage>();
            List<Rigidbody> bodies = new List<Rigidbody>(Rigidbody.s_all);
            for (int i = 0; i < bodies.Count; i++)
            {
                Rigidbody body = bodies[i];
                if (Collider.IsDestroyed(body))
                {
                    Rigidbody.s_all.Remove(body);
                    s_contacts.Remove(body);
                    continue;
                }
                if (body.gameObject == null || !body.gameObject.activeInHierarchy || body.isKinematic)
                {
                    body.ClearPending();
                    s_contacts.Remove(body);
                    continue;
                }
                StepBody(body, dt, boxes, messages);
            }

            for (int i = 0; i < messages.Count; i++)
            {
                GameObject target = messages[i].target;
                if (target == null) continue;
                // Only OnCollisionEnter is sent in this stub; Unity also sends OnCollisionStay and
                // OnCollisionExit.
                EngineLoop.SendMessage(target, "OnCollisionEnter", messages[i].collision);
            }
        }

        private static void StepBody(Rigidbody body, float dt, List<Box> boxes, List<PendingMessage> messages)
        {
            RigidbodyConstraints constraints = body.constraints;

            // Integrate velocity.
            Vector3 v = body.velocity;
            if (body.useGravity) v += Physics.gravity * dt;
            v += body.m_pendingAcceleration * dt + body.m_pendingVelocityChange;
            v *= System.Math.Max(0f, 1f - body.drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;

            Vector3 w = body.angularVelocity;
            w += body.m_pendingAngularAcceleration * dt + body.m_pendingAngularVelocityChange;
            w *= System.Math.Max(0f, 1f - body.angularDrag * dt);
            if (w.magnitude > body.maxAngularVelocity) w = w.normalized * body.maxAngularVelocity;
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            body.ClearPending();

            Vector3 impactVelocity = v;
            Transform bodyTransform = body.transform;

            // The body's own boxes and the boxes it can meet.
            List<Box> own = new List<Box>();
            List<Box> others = new List<Box>();
            for (int i = 0; i < boxes.Count; i++)
            {
                Box b = boxes[i];
                if (b.body == body) own.Add(b);
            }
            for (int i = 0; i < boxes.Count; i++)
            {
                Box b = boxes[i];
                if (b.body == body || IsInHierarchy(b.collider.transform, bodyTransform) || IsIgnored(own, b.collider)) continue;
                others.Add(b);
            }

            Vector3 total = new Vector3(0f, 0f, 0f);
            List<Touch> touches = new List<Touch>();
            bool grounded = false;

            if (own.Count > 0 && body.detectCollisions)
            {
                Vector3 bmin = own[0].min, bmax = own[0].max;
                for (int i = 1; i < own.Count; i++)
                {
                    bmin = Vector3.Min(bmin, own[i].min);
                    bmax = Vector3.Max(bmax, own[i].max);
                }

                // The faces of static colliders that the box rests on at the start of the step: never pushed through them.
                bool[] rests = new bool[6]; // axis * 2 + 0: on a face below it along the axis, + 1: on a face above
                for (int i = 0; i < others.Count; i++)
                {
                    Box o = others[i];
                    for (int a = 0; a < 3 && o.isStatic; a++)
                    {
                        if (!OverlapsOtherAxes(bmin, bmax, o.min, o.max, a)) continue;
                        if (System.Math.Abs(bmin[a] - o.max[a]) <= kContactSkin) rests[a * 2] = true;
                        if (System.Math.Abs(bmax[a] - o.min[a]) <= kContactSkin) rests[a * 2 + 1] = true;
                    }
                }

                // Leave static colliders that the box overlaps (after a rotation, a spawn, a teleport), the shortest way
                // that does not go into a face it rests on.
                for (int i = 0; i < others.Count; i++)
                {
                    Box o = others[i];
                    if (!o.isStatic || !Overlaps(bmin, bmax, o.min, o.max, -kEpsilon)) continue;
                    int bestAxis = 0;
                    float bestPush = float.PositiveInfinity;
                    Vector3 surface = o.collider.m_hostSurfaceNormal; // a room surface: out through its face only
                    bool any = surface == Vector3.zero;
                    for (int a = 0; a < 3; a++)
                    {
                        float up = o.max[a] - bmin[a];
                        float down = -(bmax[a] - o.min[a]);
                        if (!rests[a * 2 + 1] && (any || surface[a] > 0f) && up < System.Math.Abs(bestPush)) { bestPush = up; bestAxis = a; }
                        if (!rests[a * 2] && (any || surface[a] < 0f) && -down < System.Math.Abs(bestPush)) { bestPush = down; bestAxis = a; }
                    }
                    if (float.IsInfinity(bestPush)) continue;
                    Vector3 push = new Vector3(0f, 0f, 0f);
                    push[bestAxis] = bestPush;
                    bmin += push;
                    bmax += push;
                    total += push;
                    Vector3 n = new Vector3(0f, 0f, 0f);
                    n[bestAxis] = bestPush > 0f ? 1f : -1f;
                    if (v[bestAxis] * n[bestAxis] < 0f) v[bestAxis] = 0f;
                    if (n.y > 0.5f) grounded = true;
                    touches.Add(MakeTouch(o, n, bmin, bmax));
                }

                // Move axis by axis, cut at the first static face on the way.
                Vector3 delta = v * dt;
                int[] order = { 1, 0, 2 };
                for (int k = 0; k < 3; k++)
                {
                    int a = order[k];
                    float d = delta[a];
                    if (d == 0f) continue;
                    Box hit = null;
                    for (int i = 0; i < others.Count; i++)
                    {
                        Box o = others[i];
                        // Only static boxes cut the move, so two non-kinematic bodies pass through
                        // each other here, unlike Unity, where they push each other apart.
                        if (!o.isStatic || !OverlapsOtherAxes(bmin, bmax, o.min, o.max, a)) continue;
                        if (d < 0f && bmin[a] >= o.max[a] - kEpsilon && bmin[a] + d < o.max[a])
                        {
                            d = o.max[a] - bmin[a];
                            hit = o;
                        }
                        else if (d > 0f && bmax[a] <= o.min[a] + kEpsilon && bmax[a] + d > o.min[a])
                        {
                            d = o.min[a] - bmax[a];
                            hit = o;
                        }
                    }
                    bmin[a] += d;
                    bmax[a] += d;
                    total[a] += d;
                    if (hit != null)
                    {
                        Vector3 n = new Vector3(0f, 0f, 0f);
                        n[a] = delta[a] < 0f ? 1f : -1f;
                        v[a] = 0f;
                        if (n.y > 0.5f) grounded = true;
                        touches.Add(MakeTouch(hit, n, bmin, bmax));
                    }
                }

                // Everything else within the contact skin (moving bodies, sides brushed along).
                for (int i = 0; i < others.Count; i++)
                {
                    Box o = others[i];
                    if (HasTouch(touches, o) || !Overlaps(bmin, bmax, o.min, o.max, kContactSkin)) continue;
                    touches.Add(MakeTouch(o, OverlapNormal(bmin, bmax, o.min, o.max), bmin, bmax));
                }

                for (int i = 0; i < own.Count; i++)
                {
                    own[i].min += total;
                    own[i].max += total;
                }
            }
            else
            {
                total = v * dt;
            }

            if (grounded)
            {
                // Plain Coulomb friction on floors, and spinning dies down.
                Vector3 flat = new Vector3(v.x, 0f, v.z);
                float speed = flat.magnitude;
                // One fixed friction for every floor, whatever PhysicMaterial either side has,
                // unlike Unity, which combines the materials' friction.
                float loss = kFriction * Physics.gravity.magnitude * dt;
                Vector3 keep = speed > loss ? flat * ((speed - loss) / speed) : new Vector3(0f, 0f, 0f);
                v.x = keep.x;
                v.z = keep.z;
                w *= System.Math.Max(0f, 1f - kGroundAngularDamping * dt);
            }

            bool moves = total.x != 0f || total.y != 0f || total.z != 0f;
            float angle = w.magnitude * dt;
            if (moves || angle > 0f)
            {
                // Non-kinematic bodies below this one move by their own physics, not with it: they keep their world pose.
                List<Rigidbody> inner = new List<Rigidbody>(body.GetComponentsInChildren<Rigidbody>());
                inner.RemoveAll(b => b == body || b.isKinematic);
                Vector3[] innerPositions = inner.ConvertAll(b => b.transform.position).ToArray();
                Quaternion[] innerRotations = inner.ConvertAll(b => b.transform.rotation).ToArray();
                if (moves) bodyTransform.position = bodyTransform.position + total;
                if (angle > 0f) bodyTransform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, w / w.magnitude) * bodyTransform.rotation;
                for (int i = 0; i < inner.Count; i++)
                {
                    inner[i].transform.position = innerPositions[i];
                    inner[i].transform.rotation = innerRotations[i];
                }
            }
            body.velocity = v;
            body.angularVelocity = w;

            // Contacts: start of each new one sends OnCollisionEnter to both sides.
            List<Collider> previous;
            s_contacts.TryGetValue(body, out previous);
            List<Collider> current = new List<Collider>(touches.Count);
            for (int i = 0; i < touches.Count; i++)
            {
                Touch t = touches[i];
                current.Add(t.box.collider);
                if (previous != null && previous.Contains(t.box.collider)) continue;
                if (t.box.body != null && !t.box.isStatic && Touches(t.box.body, body)) continue; // the other body already reported it
                QueueMessages(body, own, t, impactVelocity, messages);
            }
            if (current.Count > 0) s_contacts[body] = current;
            else s_contacts.Remove(body);
        }

        private static void QueueMessages(Rigidbody body, List<Box> own, Touch t, Vector3 impactVelocity, List<PendingMessage> messages)
        {
            Collider thisCollider = own.Count > 0 ? own[0].collider : null;
            for (int i = 0; i < own.Count; i++)
            {
                if (Overlaps(own[i].min, own[i].max, t.box.min, t.box.max, kContactSkin * 2f)) { thisCollider = own[i].collider; break; }
            }
            Collider other = t.box.collider;
            Rigidbody otherBody = t.box.body;
            Vector3 otherVelocity = otherBody != null && !otherBody.isKinematic ? otherBody.velocity : new Vector3(0f, 0f, 0f);

            Collision toBody = new Collision();
            toBody.m_Collider = other;
            toBody.m_Rigidbody = otherBody;
            // One contact point per collision here, where Unity may report several.
            toBody.m_Contacts = new ContactPoint[] { new ContactPoint(t.point, t.normal, thisCollider, other) };
            toBody.m_RelativeVelocity = impactVelocity - otherVelocity;
            AddMessage(messages, body.gameObject, toBody);
            if (thisCollider != null && thisCollider.gameObject != body.gameObject) AddMessage(messages, thisCollider.gameObject, toBody);

            Collision toOther = new Collision();
            toOther.m_Collider = thisCollider;
            toOther.m_Rigidbody = body;
            toOther.m_Contacts = new ContactPoint[] { new ContactPoint(t.point, -t.normal, other, thisCollider) };
            toOther.m_RelativeVelocity = otherVelocity - impactVelocity;
            AddMessage(messages, other.gameObject, toOther);
            if (otherBody != null && otherBody.gameObject != other.gameObject) AddMessage(messages, otherBody.gameObject, toOther);
        }

        private static void AddMessage(List<PendingMessage> messages, GameObject target, Collision collision)
        {
            PendingMessage m;
            m.target = target;
            m.collision = collision;
            messages.Add(m);
        }

        /// <summary>Whether `body` has a started contact with a collider of `other`.</summary>
        private static bool Touches(Rigidbody body, Rigidbody other)
        {
            List<Collider> contacts;
            if (!s_contacts.TryGetValue(body, out contacts)) return false;
            for (int i = 0; i < contacts.Count; i++)
            {
                Collider c = contacts[i];
                if (!Collider.IsDestroyed(c) && c.attachedRigidbody == other) return true;
            }
            return false;
        }

        private static bool HasTouch(List<Touch> touches, Box box)
        {
            for (int i = 0; i < touches.Count; i++)
            {
                if (touches[i].box == box) return true;
            }
            return false;
        }

        private static Touch MakeTouch(Box o, Vector3 normal, Vector3 bmin, Vector3 bmax)
        {
            Touch t;
            t.box = o;
            t.normal = normal;
            // Middle of the two boxes' common part (or of the gap between them) on each axis; on the face along the normal.
            Vector3 p = new Vector3(0f, 0f, 0f);
            for (int a = 0; a < 3; a++)
            {
                float lo = System.Math.Max(bmin[a], o.min[a]);
                float hi = System.Math.Min(bmax[a], o.max[a]);
                p[a] = (lo + hi) * 0.5f;
                if (normal[a] > 0.5f) p[a] = o.max[a];
                else if (normal[a] < -0.5f) p[a] = o.min[a];
            }
            t.point = p;
            return t;
        }

        /// <summary>Axis of least overlap, pointing from the other box toward the body.</summary>
        private static Vector3 OverlapNormal(Vector3 bmin, Vector3 bmax, Vector3 omin, Vector3 omax)
        {
            int bestAxis = 1;
            float bestDepth = float.PositiveInfinity;
            float sign = 1f;
            for (int a = 0; a < 3; a++)
            {
                float fromAbove = omax[a] - bmin[a];
                float fromBelow = bmax[a] - omin[a];
                if (fromAbove < bestDepth) { bestDepth = fromAbove; bestAxis = a; sign = 1f; }
                if (fromBelow < bestDepth) { bestDepth = fromBelow; bestAxis = a; sign = -1f; }
            }
            Vector3 n = new Vector3(0f, 0f, 0f);
            n[bestAxis] = sign;
            return n;
        }

        /// <summary>Boxes overlap when grown by `margin` (a negative margin asks for a real overlap deeper than it).</summary>
        private static bool Overlaps(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax, float margin)
        {
            for (int a = 0; a < 3; a++)
            {
                if (amin[a] >= bmax[a] + margin || amax[a] <= bmin[a] - margin) return false;
            }
            return true;
        }

        private static bool OverlapsOtherAxes(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax, int axis)
        {
            for (int a = 0; a < 3; a++)
            {
                if (a == axis) continue;
                if (amin[a] >= bmax[a] - kEpsilon || amax[a] <= bmin[a] + kEpsilon) return false;
            }
            return true;
        }

        private static bool IsInHierarchy(Transform t, Transform root)
        {
            while (t != null)
            {
                if (t == root) return true;
                t = t.parent;
            }
            return false;
        }

        private static bool IsIgnored(List<Box> own, Collider other)
        {
            for (int i = 0; i < own.Count; i++)
            {
                if (Physics.GetIgnoreCollision(own[i].collider, other)) return true;
            }
            return false;
        }
    }
}

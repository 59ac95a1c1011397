// Stand-in for UnityEngine.ParticleSystem (Unity engine, not available here): plain particles. While playing with
// emission enabled the system makes rateOverTime particles a second (and Emit(n) makes n at once); each starts at the
// system's position, moves along its forward at startSpeed, falls by Physics.gravity * gravityModifierMultiplier and lives
// startLifetime seconds. A particle whose step crosses a non-trigger collider (world box) of another object (not this
// object, its parents or children; layer in collision.collidesWith) dies there, the hit is kept for GetCollisionEvents
// (this frame's hits), and OnParticleCollision(thatGameObject) goes to this system's GameObject once per object hit.
// playOnAwake systems start playing when their object is first seen active (and again after being re-activated);
// non-looping systems stop emitting after `duration`. Size, colour, rotation and simulationSpace are data only.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        internal static readonly List<ParticleSystem> s_all = new List<ParticleSystem>();

        private struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float age;
            public float lifetime;
        }

        private struct RecordedHit
        {
            public GameObject gameObject;
            public ParticleCollisionEvent collisionEvent;
        }

        // main
        private float m_duration = 5f;
        private bool m_loop = true;
        private bool m_playOnAwake = true;
        /// <summary>
        /// A new system's particles live 2 seconds in this stub, whereas Unity's default start
        /// lifetime is 5 seconds.
        /// </summary>
        private float m_startLifetime = 2f;
        private float m_startSpeed = 5f;
        private float m_startSize = 1f;
        private Color m_startColor = new Color(1f, 1f, 1f, 1f);
        private float m_gravityModifier;
        private int m_maxParticles = 1000;
        private ParticleSystemSimulationSpace m_simulationSpace = ParticleSystemSimulationSpace.Local;
        private Vector3 m_startRotation3D;
        // emission
        private bool m_emissionEnabled = true;
        private float m_rateOverTime = 10f;
        // collision
        private bool m_collisionEnabled = true;
        private int m_collidesWith = Physics.AllLayers;
        // state
        private bool m_started;
        private bool m_isPlaying;
        private bool m_isEmitting;
        private bool m_isPaused;
        private float m_time;
        private float m_emitAccumulator;
        private List<Particle> m_particles = new List<Particle>();
        private List<RecordedHit> m_hits = new List<RecordedHit>();

        public ParticleSystem()
        {
            s_all.Add(this);
        }

        // ---- modules (structs that write through to their system, as Unity's) ----

        public struct MainModule
        {
            internal ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem system) { m_ParticleSystem = system; }

            public float duration { get { return m_ParticleSystem.m_duration; } set { m_ParticleSystem.m_duration = value; } }
            public bool loop { get { return m_ParticleSystem.m_loop; } set { m_ParticleSystem.m_loop = value; } }
            public bool playOnAwake { get { return m_ParticleSystem.m_playOnAwake; } set { m_ParticleSystem.m_playOnAwake = value; } }
            /// <summary>
            /// Plain floats in this stub, where Unity's start lifetime, start speed and gravity
            /// modifier are MinMaxCurve values; each Multiplier form reads and writes the same
            /// field as its plain form.
            /// </summary>
            public float startLifetime { get { return m_ParticleSystem.m_startLifetime; } set { m_ParticleSystem.m_startLifetime = value; } }
            public float startLifetimeMultiplier { get { return m_ParticleSystem.m_startLifetime; } set { m_ParticleSystem.m_startLifetime = value; } }
            public float startSpeed { get { return m_ParticleSystem.m_startSpeed; } set { m_ParticleSystem.m_startSpeed = value; } }
            public float startSpeedMultiplier { get { return m_ParticleSystem.m_startSpeed; } set { m_ParticleSystem.m_startSpeed = value; } }
            public float startSize { get { return m_ParticleSystem.m_startSize; } set { m_ParticleSystem.m_startSize = value; } }
            public Color startColor { get { return m_ParticleSystem.m_startColor; } set { m_ParticleSystem.m_startColor = value; } }
            public float gravityModifier { get { return m_ParticleSystem.m_gravityModifier; } set { m_ParticleSystem.m_gravityModifier = value; } }
            public float gravityModifierMultiplier { get { return m_ParticleSystem.m_gravityModifier; } set { m_ParticleSystem.m_gravityModifier = value; } }
            public int maxParticles { get { return m_ParticleSystem.m_maxParticles; } set { m_ParticleSystem.m_maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_ParticleSystem.m_simulationSpace; } set { m_ParticleSystem.m_simulationSpace = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_ParticleSystem;

            internal EmissionModule(ParticleSystem system) { m_ParticleSystem = system; }

            public bool enabled { get { return m_ParticleSystem.m_emissionEnabled; } set { m_ParticleSystem.m_emissionEnabled = value; } }
            public float rateOverTime { get { return m_ParticleSystem.m_rateOverTime; } set { m_ParticleSystem.m_rateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return m_ParticleSystem.m_rateOverTime; } set { m_ParticleSystem.m_rateOverTime = value; } }
        }

        public struct CollisionModule
        {
            internal ParticleSystem m_ParticleSystem;

            internal CollisionModule(ParticleSystem system) { m_ParticleSystem = system; }

            /// <summary>
            /// True for a new system in this stub, whereas Unity's collision module starts
            /// disabled.
            /// </summary>
            public bool enabled { get { return m_ParticleSystem.m_collisionEnabled; } set { m_ParticleSystem.m_collisionEnabled = value; } }
            public LayerMask collidesWith { get { return m_ParticleSystem.m_collidesWith; } set { m_ParticleSystem.m_collidesWith = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public CollisionModule collision { get { return new CollisionModule(this); } }

        /// <summary>Unity 5.5's start rotation in radians per axis (data only).</summary>
        public Vector3 startRotation3D { get { return m_startRotation3D; } set { m_startRotation3D = value; } }

        public bool isPlaying { get { return m_isPlaying && !m_isPaused; } }

        public bool isEmitting { get { return m_isPlaying && m_isEmitting && !m_isPaused; } }

        public bool isPaused { get { return m_isPaused; } }

        public bool isStopped { get { return !m_isPlaying && !m_isPaused && m_particles.Count == 0; } }

        public int particleCount { get { return m_particles.Count; } }

        /// <summary>
        /// Keeps growing while playing, also past duration on a looping system, and cannot be set,
        /// whereas Unity's time wraps within duration while looping and has a setter.
        /// </summary>
        public float time { get { return m_time; } }

        // ---- control ----

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (!ps.m_isPlaying || !ps.m_isEmitting)
                {
                    ps.m_time = 0f;
                    ps.m_emitAccumulator = 0f;
                }
                ps.m_isPlaying = true;
                ps.m_isEmitting = true;
                ps.m_isPaused = false;
            }
        }

        public void Stop() { Stop(true); }

        /// <summary>Stops emitting; living particles go on until they die.</summary>
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_isPlaying = false;
                ps.m_isEmitting = false;
                ps.m_isPaused = false;
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_isPaused = true;
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_particles.Clear();
        }

        /// <summary>Makes `count` particles now (also while stopped, as Unity).</summary>
        public void Emit(int count)
        {
            Transform t = transform;
            Vector3 position = t.position;
            Vector3 velocity = t.forward * m_startSpeed;
            for (int i = 0; i < count && m_particles.Count < m_maxParticles; i++)
            {
                Particle p;
                p.position = position;
                p.velocity = velocity;
                p.age = 0f;
                p.lifetime = m_startLifetime;
                m_particles.Add(p);
            }
        }

        /// <summary>This frame's hits on the given object; the list is refilled. Returns their number.</summary>
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            for (int i = 0; i < m_hits.Count; i++)
            {
                if (m_hits[i].gameObject == go) collisionEvents.Add(m_hits[i].collisionEvent);
            }
            return collisionEvents.Count;
        }

        private List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> list = new List<ParticleSystem>();
            list.Add(this);
            if (withChildren && gameObject != null)
            {
                ParticleSystem[] children = GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < children.Length; i++)
                {
                    if (!ReferenceEquals(children[i], this)) list.Add(children[i]);
                }
            }
            return list;
        }

        // ---- simulation (update hook) ----

        private struct ColliderBox
        {
            public Collider collider;
            public Vector3 min;
            public Vector3 max;
        }

#pragma warning disable CA2255 // a module initializer registers the engine-loop hooks
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
#pragma warning restore CA2255
        {
            EngineLoop.AddUpdateHook(UpdateAll);
            EngineLoop.AddResetHook(ResetAll);
        }

        internal static void ResetAll()
        {
            s_all.Clear();
        }

        internal static void UpdateAll(float dt)
        {
            List<ColliderBox> boxes = null;
            List<ParticleSystem> systems = new List<ParticleSystem>(s_all);
            List<ParticleSystem> hitSystems = new List<ParticleSystem>();
            for (int i = 0; i < systems.Count; i++)
            {
                ParticleSystem ps = systems[i];
                if (Collider.IsDestroyed(ps))
                {
                    s_all.Remove(ps);
                    continue;
                }
                GameObject go = ps.gameObject;
                if (go == null) continue;
                if (!go.activeInHierarchy)
                {
                    if (ps.m_started)
                    {
                        ps.m_started = false;
                        ps.m_isPlaying = false;
                        ps.m_isEmitting = false;
                        ps.m_particles.Clear();
                        ps.m_hits.Clear();
                    }
                    continue;
                }
                if (!ps.m_started)
                {
                    ps.m_started = true;
                    if (ps.m_playOnAwake) ps.Play(false);
                }
                if (ps.m_isPaused) continue;
                ps.m_hits.Clear();

                if (ps.m_isPlaying)
                {
                    ps.m_time += dt;
                    if (!ps.m_loop && ps.m_time >= ps.m_duration) ps.m_isEmitting = false;
                    if (ps.m_isEmitting && ps.m_emissionEnabled && ps.m_rateOverTime > 0f)
                    {
                        ps.m_emitAccumulator += ps.m_rateOverTime * dt;
                        int n = (int)ps.m_emitAccumulator;
                        ps.m_emitAccumulator -= n;
                        if (n > 0) ps.Emit(n);
                    }
                }

                if (ps.m_particles.Count > 0)
                {
                    if (ps.m_collisionEnabled && boxes == null) boxes = CollectBoxes();
                    ps.Simulate(dt, ps.m_collisionEnabled ? boxes : null);
                }
                if (ps.m_isPlaying && !ps.m_isEmitting && !ps.m_loop && ps.m_particles.Count == 0) ps.m_isPlaying = false;
                if (ps.m_hits.Count > 0) hitSystems.Add(ps);
            }

            // Messages after every system moved: once per object hit, to the system's object.
            for (int i = 0; i < hitSystems.Count; i++)
            {
                ParticleSystem ps = hitSystems[i];
                List<GameObject> sent = new List<GameObject>();
                List<RecordedHit> hits = new List<RecordedHit>(ps.m_hits);
                for (int h = 0; h < hits.Count; h++)
                {
                    GameObject other = hits[h].gameObject;
                    if (sent.Contains(other)) continue;
                    sent.Add(other);
                    if (Collider.IsDestroyed(ps) || ps.gameObject == null || other == null) continue;
                    // Sent only to the system's object and with no switch to turn it off, whereas
                    // Unity sends OnParticleCollision only when the collision module's
                    // send-collision-messages option is on, and also sends it to the scripts of
                    // the object that was hit.
                    EngineLoop.SendMessage(ps.gameObject, "OnParticleCollision", other);
                }
            }
        }

        private static List<ColliderBox> CollectBoxes()
        {
            List<Collider> live = Collider.LiveColliders();
            List<ColliderBox> boxes = new List<ColliderBox>(live.Count);
            for (int i = 0; i < live.Count; i++)
            {
                if (live[i].isTrigger) continue;
                ColliderBox b;
                b.collider = live[i];
                live[i].GetWorldBox(out b.min, out b.max);
                boxes.Add(b);
            }
            return boxes;
        }

        private void Simulate(float dt, List<ColliderBox> boxes)
        {
            Vector3 gravity = Physics.gravity * m_gravityModifier;
            Transform own = transform;
            for (int i = m_particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_particles[i];
                p.age += dt;
                if (p.age >= p.lifetime)
                {
                    m_particles.RemoveAt(i);
                    continue;
                }
                p.velocity += gravity * dt;
                Vector3 step = p.velocity * dt;
                float length = step.magnitude;
                if (boxes != null && length > 0f)
                {
                    Vector3 dir = step / length;
                    int bestBox = -1;
                    float bestT = float.PositiveInfinity;
                    int bestAxis = -1;
                    for (int b = 0; b < boxes.Count; b++)
                    {
                        ColliderBox box = boxes[b];
                        float tEnter, tExit;
                        int axis;
                        if (!Physics.RayBox(p.position, dir, box.min, box.max, out tEnter, out tExit, out axis)) continue;
                        if (tEnter < 0f || axis < 0 || tEnter > length || tEnter >= bestT) continue;
                        if (!Physics.InMask(box.collider, m_collidesWith) || IsRelated(box.collider.transform, own)) continue;
                        bestT = tEnter;
                        bestBox = b;
                        bestAxis = axis;
                    }
                    if (bestBox >= 0)
                    {
                        Collider hit = boxes[bestBox].collider;
                        RecordedHit record;
                        record.gameObject = hit.gameObject;
                        record.collisionEvent = new ParticleCollisionEvent(p.position + dir * bestT, Physics.AxisNormal(bestAxis, dir[bestAxis]), p.velocity, hit);
                        m_hits.Add(record);
                        // The particle always dies on a hit in this stub, whereas Unity's
                        // collision module by default bounces it and takes none of its lifetime.
                        m_particles.RemoveAt(i);
                        continue;
                    }
                }
                p.position += step;
                m_particles[i] = p;
            }
        }

        /// <summary>The same object, one of its parents or one of its children.</summary>
        private static bool IsRelated(Transform a, Transform b)
        {
            for (Transform t = a; t != null; t = t.parent)
            {
                if (t == b) return true;
            }
            for (Transform t = b; t != null; t = t.parent)
            {
                if (t == a) return true;
            }
            return false;
        }
    }
}

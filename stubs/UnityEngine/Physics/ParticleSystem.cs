// Stand-in for Unity's ParticleSystem: playing and module settings, and particle collision as a
// forward ray as far as a particle travels, startSpeed x startLifetime (while playing and emitting
// with its collision module on, each physics step).
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public class ParticleSystem : Component
    {
        bool playing = true;
        bool emitting = true;
        bool collides;
        float duration = 5f;
        // 20 m of travel unless the host sets them.
        float startSpeed = 5f, startLifetime = 4f;
        ParticleSystemSimulationSpace simulationSpace;

        public bool isPlaying { get { return playing && gameObject.activeInHierarchy; } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return ps.simulationSpace; } set { ps.simulationSpace = value; } }
            public float startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public float startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emitting; } set { ps.emitting = value; } }
        }

        // Off by default, as in Unity: only systems set to collide send OnParticleCollision.
        public struct CollisionModule
        {
            readonly ParticleSystem ps;
            internal CollisionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.collides; } set { ps.collides = value; } }
        }

        // Plays on awake: starts again whenever its object becomes active.
        internal override void EngineActivation(bool active) { if (active) playing = true; }

        // The first solid collider of another hierarchy on the forward ray gets OnParticleCollision
        // with this system's object, and this system's object gets it with the one hit.
        internal override void EngineFixedStep()
        {
            if (!playing || !emitting || !collides) return;
            Transform t = transform;
            foreach (RaycastHit hit in Physics.Cast(t.position, t.forward, 0f, startSpeed * startLifetime, Physics.AllLayers, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.transform.root == t.root) continue;
                Physics.Deliver(hit.collider.gameObject, "OnParticleCollision", gameObject);
                Physics.Deliver(gameObject, "OnParticleCollision", hit.collider.gameObject);
                return;
            }
        }
    }
}

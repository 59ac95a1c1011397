// Stand-in for UnityEngine.ParticleSystemSimulationSpace (Unity engine, not available here): data only; the stand-in
// particles always move in world space.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }
}

// Registration of the rendering / animation / audio / UI stand-ins with the stand-in engine loop (no Unity counterpart):
// the animator and audio update hooks, and the reset of their statics.
namespace UnityEngine
{
    internal static class RenderHooks
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            EngineLoop.AddUpdateHook(Animator.Step);
            EngineLoop.AddUpdateHook(AudioSource.Step);
            EngineLoop.AddResetHook(Reset);
        }

        private static void Reset()
        {
            RenderTexture.HostReset();
            RenderSettings.HostReset();
            AudioListener.HostReset();
            Gizmos.color = Color.white;
            UnityEngine.EventSystems.EventSystem.HostReset();
        }
    }
}

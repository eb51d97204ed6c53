// Stand-in wiring (Unity engine internals): joins the other stand-ins to the player loop when the assembly loads -
// Input and the frame's draw list are renewed at the start of every frame, RuntimeAnimatorController assets load
// from their data files, and Engine.Reset clears what the recorders kept.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class EngineHooks
    {
        [ModuleInitializer]
        internal static void Init()
        {
            Engine.BeforeFrame += Graphics.DrawCalls.Clear;
            Engine.BeforeFrame += Input.NextFrame;
            Engine.RegisterAssetLoader(typeof(RuntimeAnimatorController), RuntimeAnimatorController.Load);
            Engine.OnReset += () =>
            {
                Input.Clear();
                Graphics.DrawCalls.Clear();
                AudioSource.History.Clear();
                AudioListener.volume = 1f; AudioListener.pause = false;
                RenderSettings.skybox = null;
                QualitySettings.SetQualityLevel(1);
                Analytics.Analytics.Events.Clear();
                Advertisements.Advertisement.Reset();
            };
        }
    }
}

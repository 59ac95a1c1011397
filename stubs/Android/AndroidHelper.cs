// Stand-in for AndroidHelper (Google Tango Unity SDK's Android helper, not available here): GetUnityActivity returns the
// player activity, whose intent extras come from the host (its command line): HostSetIntExtra; a missing extra gives the
// caller's default. Global namespace, as src/UIManager.cs names it without `using Tango;`. The extras belong to the
// process, so EngineLoop.Reset keeps them; HostClearIntExtras drops them.
using System.Collections.Generic;
using UnityEngine;

public static class AndroidHelper
{
    public static Dictionary<string, int> s_intExtras = new Dictionary<string, int>();

    public static AndroidJavaObject GetUnityActivity()
    {
        return new AndroidJavaObject(AndroidJavaObject.kActivityClass);
    }

    /// <summary>Host: an int extra of the intent that started the game (e.g. "autoStart", 1).</summary>
    public static void HostSetIntExtra(string name, int value)
    {
        s_intExtras[name] = value;
    }

    /// <summary>Host: forgets every intent extra.</summary>
    public static void HostClearIntExtras()
    {
        s_intExtras.Clear();
    }

    public static int HostGetIntExtra(string name, int defaultValue)
    {
        int value;
        return name != null && s_intExtras.TryGetValue(name, out value) ? value : defaultValue;
    }
}

// Stand-in for UnityEngine.Resources (Unity engine, not available here): there are no asset files, so the host
// registers prefabs (or other assets) under a path and LoadAll returns them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Resources
    {
        private static readonly List<KeyValuePair<string, Object>> s_assets = new List<KeyValuePair<string, Object>>();

        /// <summary>Host: an asset (usually an inactive prefab template GameObject) that LoadAll(path) returns.</summary>
        public static void HostRegister(string path, Object asset)
        {
            s_assets.Add(new KeyValuePair<string, Object>(Normalize(path), asset));
        }

        /// <summary>The assets registered under path (or a sub-folder): those of type T, or the T component of a
        /// registered GameObject.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string p = Normalize(path);
            List<T> result = new List<T>();
            foreach (KeyValuePair<string, Object> entry in s_assets)
            {
                if (entry.Value == null) continue;
                if (entry.Key != p && p.Length > 0 && !entry.Key.StartsWith(p + "/")) continue;
                T asset = entry.Value as T;
                GameObject go = entry.Value as GameObject;
                if (asset == null && go != null) asset = go.GetComponent<T>();
                if (asset != null) result.Add(asset);
            }
            return result.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        internal static void ResetState()
        {
            s_assets.Clear();
        }

        private static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }
    }
}

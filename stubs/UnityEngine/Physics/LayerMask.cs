// Stand-in for UnityEngine.LayerMask (Unity engine, not available here): the project's fixed layer table
// (Default 0, TransparentFX 1, Ignore Raycast 2, Water 4, UI 5, Terrain 8, WorldBounds 9, UFO 10, ARImage 11, MagicHand 12),
// name <-> index look-ups and masks built from names.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_layerNames = BuildNames();

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

        /// <summary>Index of the named layer, or -1 when the table has no such layer.</summary>
        public static int NameToLayer(string layerName)
        {
            if (layerName == null) return -1;
            for (int i = 0; i < s_layerNames.Length; i++)
            {
                if (s_layerNames[i] == layerName) return i;
            }
            return -1;
        }

        /// <summary>Name of the layer, or "" when the table has none at that index.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_layerNames.Length) return "";
            return s_layerNames[layer] ?? "";
        }

        /// <summary>Mask with the bits of the named layers; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) return 0;
            int mask = 0;
            for (int i = 0; i < layerNames.Length; i++)
            {
                int layer = NameToLayer(layerNames[i]);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        private static string[] BuildNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Terrain";
            names[9] = "WorldBounds";
            names[10] = "UFO";
            names[11] = "ARImage";
            names[12] = "MagicHand";
            return names;
        }
    }
}

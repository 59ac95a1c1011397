using UnityEngine;

/// <summary>Dig points and object bubbles: the dig point's sounds, and the plain objects the first dig points give (the
/// DigPoint spawn order; a growing sprout's own scenario is not rebuilt).</summary>
public static partial class Prefabs
{
    public static BaseWorldObject s_sprout;
    public static BaseWorldObject s_sunflowerSprout;

    static partial void BuildBubblePrefabs()
    {
        s_digPoint.m_digAudioEventData = Make.Sound("Dig");
        s_digPoint.m_digcompleteAudioEventData = Make.Sound("DigComplete");
        s_sprout = DugObject("Sprout", 0.1f);
        s_sunflowerSprout = DugObject("SunflowerSprout", 0.15f);
    }

    /// <summary>A plain placeable world object: a box with a blank model, pinnable, collected with a sound.</summary>
    static BaseWorldObject DugObject(string name, float size)
    {
        BaseWorldObject obj = Body(World<BaseWorldObject>(name), Vector3.one * size);
        obj.m_contextMenuEntries = new ContextMenuEntryData[0];
        obj.m_objectMenuEntryData.m_collectionAudioEventData = Make.Sound("Collect" + name);
        return obj;
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Placing and handling objects: a plain object to handle (a rock: pinnable, nudgeable, a body, sizes within
/// the world objects' limits, one context entry of its own), the grow and shrink rays' hit effects and sounds, and the
/// scene parts MainUIScene asks for: the rays' HUD buttons with their lasers, the object menus' section tabs.
/// </summary>
public static partial class Prefabs
{
    public static BaseWorldObject s_rock;
    public static GameObject s_sizeSuccessVFX;
    public static GameObject s_sizeFailVFX;
    public static AudioEventData s_growAudio;
    public static AudioEventData s_shrinkAudio;

    static partial void BuildHandlingPrefabs()
    {
        s_rock = World<BaseWorldObject>("Rock");
        BoxCollider body = s_rock.gameObject.AddComponent<BoxCollider>();
        // A 0.1 box with its centre at half its height, so its bottom sits on the pivot.
        body.size = Vector3.one * 0.1f;
        body.center = new Vector3(0f, 0.05f, 0f);
        s_rock.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material("Rock");
        s_rock.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        s_rock.gameObject.AddComponent<Pinnable>();
        s_rock.gameObject.AddComponent<Nudgeable>();
        // Sparkles live under the rock, hidden until ShowSparkles turns them on.
        s_rock.m_sparkles = Vfx("RockSparkles", 0f);
        s_rock.m_sparkles.transform.SetParent(s_rock.transform, false);
        s_rock.m_sparkles.SetActive(false);
        ContextMenuEntryData shine = new ContextMenuEntryData();
        shine.m_label = "Shine";
        shine.m_action = new UnityEngine.Events.UnityEvent();
        // The Shine entry calls ShowSparkles.
        shine.m_action.AddListener(s_rock.ShowSparkles);
        s_rock.m_contextMenuEntries = new ContextMenuEntryData[] { shine };

        s_sizeSuccessVFX = Vfx("SizeSuccessVFX");
        s_sizeFailVFX = Vfx("SizeFailVFX");
        s_growAudio = Make.Sound("Grow");
        s_shrinkAudio = Make.Sound("Shrink");
    }

    /// <summary>A grow or shrink ray: the HUD button firing the ray gun of a hand. The laser sits on the gun (shown only
    /// while the hand is equipped) at the reticle's line when the hand is at its hold pose, so it hits what the reticle shows.</summary>
    public static SizeModifierButton SizeRay(string name, Transform hud, float x, float y, string label, MagicHand hand, float deltaScale)
    {
        SizeModifierButton button = Make.Button<SizeModifierButton>(name, hud, x, y, label);
        button.m_magicHand = hand;
        button.m_laserAnimator = hand.m_equipmentModel.AddComponent<Animator>();
        Vector3 hold = hand.m_landscapeHoldPose.localPosition;
        // The hold pose's offset is undone, e.g. a hold at (0.1, -0.2) puts the laser at (-0.1,
        // 0.2), so with the hand at hold the laser lies on the reticle's line.
        ParticleSystem particles = Make.New<ParticleSystem>(name + "Laser", hand.m_equipmentModel.transform, new Vector3(-hold.x, -hold.y, 0f));
        ParticleSystem.CollisionModule collision = particles.collision;
        // The laser passes through water and hits every other layer.
        collision.collidesWith = Utils.kAllButWaterLayerMask;
        button.m_laserVFX = particles.gameObject.AddComponent<LaserVFX>();
        SizeModifyingParticle sizer = particles.gameObject.AddComponent<SizeModifyingParticle>();
        sizer.m_deltaScale = deltaScale;
        sizer.m_successParticlesPrefab = s_sizeSuccessVFX;
        sizer.m_failParticlePrefabs = s_sizeFailVFX;
        return button;
    }

    /// <summary>The section tabs of an object menu, above it: the story's first objects, then every other object.</summary>
    public static void MenuTabs(ObjectMenu menu)
    {
        GameObject tabs = Make.Group(menu.name + "Tabs", menu.transform, -480f, 125f, 480f, 90f);
        // Home holds the person's and the first house's entries. Things holds every other world
        // entry, with every copy of those two left out.
        menu.m_tabs = new ScrollTab[] { ScrollTab(menu, tabs.transform, -120f, "Home", s_person.m_objectMenuEntryData, s_firstHouse.m_objectMenuEntryData),
            ScrollTab(menu, tabs.transform, 120f, "Things", s_worldEntries.FindAll(e => e != s_person.m_objectMenuEntryData && e != s_firstHouse.m_objectMenuEntryData).ToArray()) };
        // Scrolling the list is passed to the menu's OnScroll.
        menu.m_scrollRect.onValueChanged.AddListener(menu.OnScroll);
    }

    static ScrollTab ScrollTab(ObjectMenu menu, Transform parent, float x, string label, params ObjectMenuEntryData[] section)
    {
        ScrollTab tab = Make.Button<ScrollTab>(menu.name + label + "Tab", parent, x, 0f, label);
        tab.m_menuData = MenuData(label + "Section", section);
        tab.m_objectMenu = menu;
        return tab;
    }
}

using UnityEngine;

/// <summary>
/// The person and the story: a pebble, a small object the person takes an interest in and picks up onto his
/// head, the rock he puts it down on, and the story chain of scenario states, the plainest that passes through every state class.
/// </summary>
public static partial class Prefabs
{
    public static BaseWorldObject s_pebble;

    static partial void BuildStoryPrefabs()
    {
        // Registered with a menu entry, so Entries("Pebble") in Build finds it for the House spawn
        // order.
        s_pebble = World<BaseWorldObject>("Pebble");
        // The centre is one radius up, so the sphere's bottom rests on the pivot.
        SphereCollider body = s_pebble.gameObject.AddComponent<SphereCollider>();
        body.radius = 0.025f;
        body.center = new Vector3(0f, 0.025f, 0f);
        // A size of 0.05 is the sphere's diameter (2 × 0.025), so the model fills the collider.
        Model("PebbleModel", s_pebble.transform, Vector3.one * 0.05f, body.center);
        PersonInterestData interest = s_pebble.gameObject.AddComponent<PersonInterestData>();
        interest.m_canBePickedUp = true;
        interest.m_textBubbleTexture = Make.Texture("A pebble!");
        interest.m_alwaysUseTextBubbleTexture = true;
        interest.m_doFlip = false;
        // s_digPoint is built in Build before this runs.
        s_digPoint.m_canBeManipulated = false; // dug by taps, not handled (a tap would open its context menu)

        // The rock is what the person puts a carried thing down on, on its top.
        s_rock.gameObject.AddComponent<PersonInterestData>().m_canHaveObjectsPutOn = true;
        // The top sits 0.1 above the rock's pivot. s_rock comes from BuildHandlingPrefabs, which
        // Build runs before this.
        s_rock.m_pinnedObjectAttachPos = Make.New<Transform>("RockTop", s_rock.transform, new Vector3(0f, 0.1f, 0f));
    }

    /// <summary>
    /// Built without a menu entry, so no state is in s_worldEntries or the sandbox menu. A null
    /// next ends the chain.
    /// </summary>
    static T State<T>(string name, GameObject next) where T : BaseScenarioState
    {
        T state = World<T>(name, false);
        state.m_onCompleteStatePrefab = next;
        return state;
    }

    /// <summary>The story, last state first: a start (a second for the inventory, reset after the story and built again
    /// when the HUD first shows) pulses the first house in the inventory, which is then placed; once the camera comes near,
    /// the person walks out (picking the house up again goes back to waiting for it), greets, digs up the first dig point
    /// with the player, runs home, wanders; then the intro is complete and dig points come. Checkpoints: the start, the
    /// greeting (the person is out of the house for good) and the intro's end.</summary>
    static GameObject BuildStoryStates()
    {
        // Built last state first, because each state takes the already built next one's
        // GameObject.
        IntroCompleteState done = State<IntroCompleteState>("StoryIntroComplete", null);
        done.m_isSaveCheckPoint = true;
        TriggerGameplayEventState daylight = State<TriggerGameplayEventState>("StoryDaylight", done.gameObject);
        daylight.m_gameplayEventId = GameplayEventId.LightingChangedToDay;
        WanderState wander = State<WanderState>("StoryWander", daylight.gameObject);
        TeleportPersonState home = State<TeleportPersonState>("StoryPersonHome", wander.gameObject);
        home.m_targetObjectData = s_firstHouse.m_objectMenuEntryData;
        // The same 0.4 in front as the first house's LeaveDest.
        home.m_offset = new Vector3(0f, 0f, 0.4f);
        home.m_teleportDelay = 3f;
        home.m_shouldTeleportThreshold = 0.3f;
        HideTextBubbleState hideDig = State<HideTextBubbleState>("StoryHideDigHere", home.gameObject);
        BaseEventTriggerScenarioState waitDug = State<BaseEventTriggerScenarioState>("StoryWaitFirstBubble", hideDig.gameObject);
        waitDug.m_completionEventId = GameplayEventId.ObjectBubbleSpawned;
        CircleObjectState circle = State<CircleObjectState>("StoryCircleDigPoint", waitDug.gameObject);
        // Set together with digHere's target id and spawnDig's m_objectIdOverride, all -1.
        circle.m_targetObjectId = -1;
        circle.m_showInterest = false;
        ShowTextBubbleState digHere = State<ShowTextBubbleState>("StoryDigHere", circle.gameObject);
        digHere.m_targetObjectId = -1;
        digHere.m_textBubbleOffset = new Vector3(0f, 0.2f, 0f);
        digHere.m_textBubbleMaterial = new Material("Tap to dig!");
        SpawnObjectState spawnDig = State<SpawnObjectState>("StorySpawnDigPoint", digHere.gameObject);
        spawnDig.m_objectToSpawnPrefab = s_digPoint.gameObject;
        spawnDig.m_objectIdOverride = -1;
        spawnDig.m_objectSpawnOffset = new Vector3(0f, 0f, 0.2f);
        SetHintState hint = State<SetHintState>("StoryHintDig", spawnDig.gameObject);
        hint.m_hintMaterial = new Material("Let's dig!");
        PersonScenarioTextBubbleState hello = State<PersonScenarioTextBubbleState>("StoryPersonHello", hint.gameObject);
        hello.m_isSaveCheckPoint = true;
        hello.m_data = Line("Thanks for my house!");
        hello.m_data.m_lookAtPlayer = true;
        hello.m_completionDelay = 3f;
        WaitForWorldObjectInteractionState waitLeft = State<WaitForWorldObjectInteractionState>("StoryWaitPersonLeft", hello.gameObject);
        waitLeft.m_completionEventId = GameplayEventId.IntroPersonLeftFirstHouse;
        waitLeft.m_isNotObjectEvent = true;
        waitLeft.m_altCompletionEventId = GameplayEventId.WorldObjectPickedup;
        waitLeft.m_altTargetObjectEntryData = s_firstHouse.m_objectMenuEntryData;
        MenuTextBubbleState comeCloser = State<MenuTextBubbleState>("StoryMenuComeCloser", waitLeft.gameObject);
        comeCloser.m_text = "Go near the house!";
        WaitForWorldObjectInteractionState waitPlaced = State<WaitForWorldObjectInteractionState>("StoryWaitFirstHousePlaced", comeCloser.gameObject);
        waitPlaced.m_completionEventId = GameplayEventId.WorldObjectPlaced;
        waitPlaced.m_targetObjectEntryData = s_firstHouse.m_objectMenuEntryData;
        // Set only here because waitPlaced exists only now. Picking the house up loops the story
        // back to waiting for its placement.
        waitLeft.m_altOnCompleteStatePrefab = waitPlaced.gameObject;
        PulseObjectMenuEntryState pulse = State<PulseObjectMenuEntryState>("StoryPulseFirstHouse", waitPlaced.gameObject);
        pulse.m_objectMenuEntryDatas = new ObjectMenuEntryData[] { s_firstHouse.m_objectMenuEntryData };
        // Returned as the chain's head and stored as s_storyStartState.
        HideTextBubbleState start = State<HideTextBubbleState>("StoryStart", pulse.gameObject);
        start.m_isSaveCheckPoint = true;
        start.m_completionDelay = 1f;
        return start.gameObject;
    }
}

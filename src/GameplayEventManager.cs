/*
 * Declares gameplay event ids and a static publish-subscribe hub for them. Callers Register a
 * callback against an id, and Dispatch later calls every callback registered for that id, passing
 * an optional data object. Unregister removes one callback. The mapping is static, so
 * registrations last until they are removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GameplayEventId
{
    /// <summary>
    /// Value 0; Dispatch rejects it as unassigned.
    /// </summary>
    None = 0,
    PlayerHurtByEnemy,
    PlayerDeath,
    EnemyDeath,
    Count,
    ActorDeselected,
    ActorSelected,
    AppendDebugText,
    ClearDebugText,
    CloudPlacedOnCeiling,
    ContextMenuSelectionChanged,
    DigPointDestroyed,
    DisableDebugMode,
    DisableSandboxMode,
    EnableDebugMode,
    EnableSandboxMode,
    EnemyDestroyed,
    EnteredWater,
    ExitedWater,
    GameEnded,
    GameLoadComplete,
    GameLoadStarted,
    GameSaveComplete,
    GameSaveStarted,
    GameStarted,
    /// <summary>
    /// Alias of None, so its value is 0, and the implicit numbering restarts after it.
    /// IntroCompleted is therefore given an explicit value; otherwise it would become 1, the same
    /// as PlayerHurtByEnemy.
    /// </summary>
    INVALID_ID = None,
    IntroCompleted = GameStarted + 1,
    IntroPersonLeftFirstHouse,
    LightingChangedToDay,
    LightingChangedToDefault,
    LightingChangedToNight,
    ObjectBubbleSpawned,
    ObjectBubbleSpawnerObjectBubbleCollected,
    PersonShowScenarioTextBubble,
    PlayerDamaged,
    PlayerHealed,
    PlayerMechStarted,
    ShowDebugText,
    ShowNoDisplay,
    SinkOff,
    SinkOn,
    TakeScreenshot,
    TangoDepthSensorRateChanged,
    TangoDynamicMeshChunkCountChanged,
    UnlockGrowRay,
    UnlockIcyEngineCrashDialog,
    UnlockLegendaryEngineCrashDialog,
    UnlockPoopyEngineCrashDialog,
    UnlockSandyEngineCrashDialog,
    UnlockShrinkRay,
    WaterOff,
    WaterOn,
    WindAffectedObjectAdded,
    WindAffectedObjectRemoved,
    WorldObjectCollected,
    WorldObjectCompleted,
    WorldObjectDeleted,
    WorldObjectNeeded,
    WorldObjectPickedup,
    WorldObjectPlaced,
    WorldObjectSpawned,
    WorldObjectTapped
}

public static class GameplayEventManager
{
    private static Dictionary<GameplayEventId, List<Action<object>>> s_eventMapping = new Dictionary<GameplayEventId, List<Action<object>>>();

    public static void Register(GameplayEventId id, Action<object> callback)
    {
        List<Action<object>> callbacks;
        if( (s_eventMapping.TryGetValue(id, out callbacks) == false) || (callbacks == null))
        {
            callbacks = new List<Action<object>>();
            s_eventMapping.Add(id, callbacks);
        }

        // Delegates compare equal when both target and method match, so registering the same
        // method on the same object twice is rejected.
        if (callbacks.Contains(callback))
        {
            Debug.LogError("Callback already registered");
            return;
        }

        callbacks.Add(callback);
    }

    public static void Unregister(GameplayEventId id, Action<object> callback)
    {
        List<Action<object>> callbacks;
        if( (s_eventMapping.TryGetValue(id, out callbacks) == false) || (callbacks == null))
        {
            // Warns only when the id has no list at all; a callback missing from an existing list
            // is ignored silently.
            Debug.LogWarning("Callback was not registered");
            return;
        }

        // Removing a callback that is not in the list does nothing.
        callbacks.Remove(callback);
    }

    public static void Dispatch(GameplayEventId id, object data = null)
    {
        if (id == GameplayEventId.None)
        {
            Debug.LogError("Tried to dispatch unassigned gameplay event id");
            return;
        }

        List<Action<object>> callbacks;
        if ((s_eventMapping.TryGetValue(id, out callbacks) == false) || (callbacks == null))
        {
            return;
        }

        // We do this so that new callbacks are notified next time this is dispatched
        callbacks = new List<Action<object>>(callbacks);

        // Iterating the copy also means a callback that unregisters itself during dispatch cannot
        // shift the indices of this loop.
        for (int i = 0, iMax = callbacks.Count; i < iMax; ++i)
        {
            callbacks[i](data);
        }
    }
}

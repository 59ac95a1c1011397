using UnityEngine;

/// <summary>
/// The game's analytics wrapper. The analytics service behind it is not part of this project and is not rebuilt:
/// each event is recorded locally as one Debug.Log line naming the event and its arguments.
/// A plain class whose instance is created on first access, so it exists before any scene object's Awake.
/// </summary>
public class AnalyticsManager
{
    private const string kLogPrefix = "Analytics: ";

    private static AnalyticsManager s_instance;

    /// <summary>
    /// Gets the analytics manager, creating it on first access.
    /// </summary>
    public static AnalyticsManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new AnalyticsManager();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Records the application starting.
    /// </summary>
    public void LogAppStart()
    {
        LogEvent("AppStart");
    }

    /// <summary>
    /// Records the application closing.
    /// </summary>
    public void LogGameClosed()
    {
        LogEvent("GameClosed");
    }

    /// <summary>
    /// Records a gameplay beat with its data.
    /// </summary>
    /// <param name="beat">Name of the beat.</param>
    /// <param name="csv">Comma separated values describing the beat.</param>
    public void LogBeat(string beat, string csv)
    {
        LogEvent("Beat", "beat=" + beat, "data=" + csv);
    }

    /// <summary>
    /// Records a new game starting.
    /// </summary>
    public void LogNewGameStart()
    {
        LogEvent("NewGameStart");
    }

    /// <summary>
    /// Records the player quitting the game to the title.
    /// </summary>
    public void LogGameQuit()
    {
        LogEvent("GameQuit");
    }

    /// <summary>
    /// Records a rocket engine being collected.
    /// </summary>
    /// <param name="engineName">Name of the collected engine.</param>
    public void LogEngineCollected(string engineName)
    {
        LogEvent("EngineCollected", "engine=" + engineName);
    }

    /// <summary>
    /// Records an auto save.
    /// </summary>
    public void LogGameAutoSaved()
    {
        LogEvent("GameAutoSaved");
    }

    /// <summary>
    /// Records a save made by the player.
    /// </summary>
    public void LogGameSaved()
    {
        LogEvent("GameSaved");
    }

    /// <summary>
    /// Records a save being loaded.
    /// </summary>
    public void LogGameLoaded()
    {
        LogEvent("GameLoaded");
    }

    /// <summary>
    /// Records the story mode being completed.
    /// </summary>
    public void LogGameStoryModeCompleted()
    {
        LogEvent("GameStoryModeCompleted");
    }

    /// <summary>
    /// Writes one log line for the event and its arguments.
    /// </summary>
    private void LogEvent(string eventName, params string[] args)
    {
        if (args.Length > 0)
        {
            Debug.Log(kLogPrefix + eventName + " (" + string.Join(", ", args) + ")");
        }
        else
        {
            Debug.Log(kLogPrefix + eventName);
        }
    }
}

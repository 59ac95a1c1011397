using System.IO;
using Xunit;

// The game keeps static singletons and a static event bus: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a fresh game through the host's own set-up, with an empty save folder of its own.</summary>
public abstract class HostTest : System.IDisposable
{
    protected string m_dataDir;
    protected string m_startLog;

    protected void StartGame(bool editor = false)
    {
        HostOptions options = new HostOptions();
        options.Editor = editor;
        StartGame(options);
    }

    protected void StartGame(HostOptions options)
    {
        // A second start in the same test reuses the folder made by the first, so saves written
        // before it stay visible. Otherwise a new folder is made under the temp path.
        m_dataDir = options.DataDir = m_dataDir ?? Path.Combine(Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        m_startLog = GameHost.Start(options);
    }

    public void Dispose()
    {
        // xUnit disposes after every test, including one that never started a game, so m_dataDir
        // may still be null.
        if (m_dataDir != null && Directory.Exists(m_dataDir))
        {
            Directory.Delete(m_dataDir, true);
        }
    }

    /// <summary>Runs player commands, one a line; returns what they printed.</summary>
    protected string Run(params string[] commands)
    {
        System.Text.StringBuilder output = new System.Text.StringBuilder();
        foreach (string command in commands)
        {
            output.Append(GameHost.Execute(command));
        }
        return output.ToString();
    }
}

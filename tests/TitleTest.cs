/*
 * Starts the game, then checks that the Tango service is connected, the title overlay is current
 * and shown with its NewGameButton, and the start log has no error.
 */
using Xunit;

public class TitleTest : HostTest
{
    [Fact]
    public void TheGameStartsOnTheTitle()
    {
        StartGame();

        Assert.True(Tango.TangoApplication.FindObjectOfType<Tango.TangoApplication>().IsServiceConnected);
        Assert.IsType<BaseTitleOverlay>(UIManager.Instance.CurrentOverlay);
        Assert.True(UIManager.Instance.CurrentOverlay.IsShown);
        string screen = Run("screen");
        Assert.Contains("overlay: TitleOverlay (shown)", screen);
        Assert.Contains("NewGameButton", screen);
        Assert.DoesNotContain("Error", m_startLog);
    }
}

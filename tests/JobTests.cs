using System.IO;
using Xunit;

// One short test a job (../shared/jobs.md), through the player as a user starts it.
public class JobTests
{
    [Fact]
    public void Start_RunsEveryScriptCleanAndSavesOnQuit()
    {
        var player = new PlayerProcess();
        string output = player.Run("wait 0.5\nscreen\nquit");
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("SettingsButton", output);
        Assert.True(File.Exists(player.Path_("Saves/config.dat")));
    }
}

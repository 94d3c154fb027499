using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game afresh and plays typed commands on it, as the start does.
/// </summary>
public class Play : IDisposable
{
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    public readonly Commands Commands;

    public Play(Options options = null, string assetData = null)
    {
        Environment.SetEnvironmentVariable("ASSETLAYER_DATA", assetData == null ? null : Path.Combine(AppContext.BaseDirectory, "assetlayer", assetData));
        Environment.SetEnvironmentVariable("FUSION_SESSIONS_DIR", Path.Combine(Path.GetTempPath(), "fusion-tests-" + Guid.NewGuid().ToString("N")));
        AssetLayer.SDK.AssetLayerSDK.Reset();
        Console.SetOut(log);
        Commands = new Commands(options ?? new Options());
    }

    /// <summary>
    /// Runs the lines and returns what they printed.
    /// </summary>
    public string Do(params string[] lines)
    {
        log.GetStringBuilder().Clear();
        foreach (var line in lines)
        {
            Commands.Run(line);
        }
        return log.ToString();
    }

    /// <summary>
    /// Names the player and hosts a room of the given size: the game scene, before ready.
    /// </summary>
    public string HostRoom(int players = 2)
    {
        return Do("type inputField Ann", "click changeNicknameBtn", "click createRoomBtn", "click button" + players,
            "type createRoomInputField Room1", "click createAndJoinRoomBtn");
    }

    public string Screen()
    {
        return Commands.Show();
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }
}

/*
 * Tests the lobby flow: setting a nickname, hosting, listing and joining rooms, and the lobby
 * music. Most tests drive one in-process game through Play. The listing and joining tests also
 * start a second game process with OtherProcess. It shares the FUSION_SESSIONS_DIR folder that
 * Play sets, so both processes see the same sessions. Runner is fetched from the global managers
 * on each access, so it is the runner left by the latest command.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;

public class LobbyTests
{
    private static NetworkRunner Runner => GlobalManagers.Instance.NetworkRunnerController.GetNetworkRunnerInstance();

    [Fact]
    public void NicknameChangeShowsTheNameAndResultAndOpensTheRoomPanel()
    {
        using var play = new Play();
        // Until a nickname is sent, the send button is disabled and the room panel is hidden.
        Assert.Contains("[changeNicknameBtn] (disabled)", play.Screen());
        Assert.Contains("createOrJoinRoomPanel (hidden)", play.Screen());

        play.Do("type inputField Ann", "click changeNicknameBtn");
        var screen = play.Screen();
        Assert.Contains("playerNickNameTMP: Ann", screen);
        Assert.Contains("correctText: NickName changed!", screen);
        Assert.Contains("[createRoomBtn]", screen);
        Assert.Equal("Ann", GlobalManagers.Instance.NetworkRunnerController.LocalPlayerNickname);

        // The success text stays for about six seconds: it is still shown at 5.9 s and gone by 6.1
        // s.
        play.Do("wait 5.9");
        Assert.Contains("correctText", play.Screen());
        play.Do("wait 0.2");
        Assert.DoesNotContain("correctText", play.Screen());
    }

    [Fact]
    public void AnEmptyNicknameCannotBeSent()
    {
        using var play = new Play();
        play.Do("type inputField A");
        // One character enables the send button. Clearing the field disables it again, the click
        // is refused, and the nickname stays the default Player.
        Assert.Contains("[changeNicknameBtn]\n", play.Screen().Replace("\r", ""));
        Assert.Contains("changeNicknameBtn is disabled", play.Do("type inputField ", "click changeNicknameBtn"));
        Assert.Equal("Player", GlobalManagers.Instance.NetworkRunnerController.LocalPlayerNickname);
    }

    [Fact]
    public void CreatingARoomHostsItWithItsNameAndPlayerLimitAndLoadsTheGame()
    {
        using var play = new Play();
        play.Do("type inputField Ann", "click changeNicknameBtn", "click createRoomBtn");
        // The two-player option is selected before any choice is made.
        Assert.Contains("[button2] <selected>", play.Screen());

        play.Do("click button3");
        var screen = play.Screen();
        Assert.Contains("[button3] <selected>", screen);
        // Picking three moves the mark, and only one option is ever marked.
        Assert.Single(screen.Split('\n'), line => line.Contains("<selected>"));

        // With only R typed the create button stays disabled, while Room1 is accepted in the next
        // step.
        Assert.Contains("[createAndJoinRoomBtn] (disabled)", play.Do("type createRoomInputField R", "show"));
        play.Do("type createRoomInputField Room1", "click createAndJoinRoomBtn");

        Assert.True(Runner.IsServer);
        Assert.Equal("Room1", Runner.SessionInfo.Name);
        // Choosing button3 becomes a session limit of three players.
        Assert.Equal(3, Runner.SessionInfo.MaxPlayers);
        Assert.Contains("[readyButton]", play.Screen());
    }

    [Fact]
    public void TheCreatePanelOpensAndCloses()
    {
        using var play = new Play();
        play.Do("type inputField Ann", "click changeNicknameBtn", "click createRoomBtn");
        Assert.Contains("createRoomInputField", play.Screen());
        play.Do("click closeRoomBtn");
        Assert.DoesNotContain("createRoomInputField", play.Screen());
    }

    [Fact]
    public void JoiningARandomRoomHostsWhenNoneIsOpen()
    {
        using var play = new Play();
        // With no room listed, joining a random room makes this process the host.
        play.Do("type inputField Ann", "click changeNicknameBtn", "click joinRandomRoomBtn");
        Assert.True(Runner.IsServer);
        Assert.Contains("[readyButton]", play.Screen());
    }

    [Fact]
    public void ARoomHostedByAnotherProcessIsListedOnceAndClickingItStartsAClientOfThatSession()
    {
        using var play = new Play();
        using var other = new OtherProcess("BobsRoom", "button2");
        play.Do("type inputField Ann", "click changeNicknameBtn", "wait 1");
        var screen = play.Screen();
        // The room appears exactly once after a second of lobby updates, and still only once after
        // another second, so repeated updates add no duplicates.
        Assert.Single(screen.Split('\n'), line => line.Contains("roomNameText: BobsRoom"));
        // The count shows 1/2 because the other process picked button2 and only Bob is in the
        // room.
        Assert.Contains("numberOfPlayersText: 1/2", screen);

        play.Do("wait 1");
        Assert.Single(play.Screen().Split('\n'), line => line.Contains("roomNameText: BobsRoom"));

        play.Do("click entryRoomBtn");
        Assert.False(Runner.IsServer);
        Assert.Equal("BobsRoom", Runner.SessionInfo.Name);
        Assert.Contains("[readyButton]", play.Screen());
    }

    [Fact]
    public void AFullRoomIsListedWithItsButtonDisabled()
    {
        using var play = new Play();
        using var other = new OtherProcess("Solo", "button1");
        play.Do("type inputField Ann", "click changeNicknameBtn", "wait 1");
        Assert.Contains("numberOfPlayersText: 1/1", play.Screen());
        // With button1 the host alone fills the room, so its entry button is disabled and a click
        // only logs a refusal.
        Assert.Contains("[entryRoomBtn] (disabled)", play.Screen());
        Assert.Contains("entryRoomBtn is disabled", play.Do("click entryRoomBtn"));
    }

    [Fact]
    public void JoiningARoomThatIsGoneFailsAndTheLobbyStays()
    {
        using var play = new Play();
        // The other process quits when this block ends, after its room was listed, so the entry is
        // stale by the time it is clicked.
        using (new OtherProcess("Gone", "button2"))
        {
            play.Do("type inputField Ann", "click changeNicknameBtn", "wait 1");
        }
        var log = play.Do("click entryRoomBtn", "wait 1");
        // The failed start is logged, the stale entry is dropped and the lobby stays without a
        // loading screen.
        Assert.Contains("Failed to start the game: GameNotFound", log);
        Assert.DoesNotContain("roomNameText: Gone", play.Screen());
        Assert.Contains("[createRoomBtn]", play.Screen());
        Assert.DoesNotContain("loadingText", play.Screen());
    }

    /// <summary>
    /// A second start process, sharing the session folder, that hosts a room until disposed.
    /// </summary>
    private class OtherProcess : System.IDisposable
    {
        private readonly Process process;

        /// <summary>
        /// Starts Start.dll under dotnet with redirected standard input. It feeds the process the
        /// same command lines a test passes to Play.Do, hosting a room named room with the player
        /// count picked by playersButton.
        /// </summary>
        public OtherProcess(string room, string playersButton)
        {
            // Reads the folder set by this test's Play, so the Play must be created before the
            // OtherProcess.
            var sessions = System.Environment.GetEnvironmentVariable("FUSION_SESSIONS_DIR");
            var start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Start.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["FUSION_SESSIONS_DIR"] = sessions;
            process = Process.Start(start);
            // All commands are sent as one newline-separated write and flushed, so the other
            // process can start without waiting for more input.
            process.StandardInput.WriteLine($"type inputField Bob\nclick changeNicknameBtn\nclick createRoomBtn\nclick {playersButton}\ntype createRoomInputField {room}\nclick createAndJoinRoomBtn");
            process.StandardInput.Flush();
            var watch = Stopwatch.StartNew();
            // Polls every 100 ms until a .session file exists in the shared folder or 30 s pass.
            // On timeout it returns without an error.
            while (!(Directory.Exists(sessions) && Directory.EnumerateFiles(sessions, "*.session").Any()) && watch.ElapsedMilliseconds < 30000)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Asks the process to quit through standard input, kills it if it has not exited within 10
        /// s, and then releases the handle.
        /// </summary>
        public void Dispose()
        {
            process.StandardInput.WriteLine("quit");
            if (!process.WaitForExit(10000))
            {
                process.Kill();
            }
            process.Dispose();
        }
    }

    [Fact]
    public void LobbyMusicPlaysTheChosenClipAfterItsDelay()
    {
        using var play = new Play();
        var music = Object.FindObjectOfType<BGMManager>();
        play.Do("wait 0.9");
        // At 0.9 s nothing is playing yet; by 1.1 s the lobby theme clip has started.
        Assert.False(music.audioSource.isPlaying);
        play.Do("wait 0.2");
        Assert.True(music.audioSource.isPlaying);
        Assert.Equal("lobby theme", music.audioSource.clip.name);
    }

    [Fact]
    public void AnOutOfRangeMusicIndexPlaysNothing()
    {
        using var play = new Play();
        BGMManager music = null;
        // Builds a BGMManager with a single clip and index 1, which is one past the end of the
        // array.
        Host.Build(() =>
        {
            music = new GameObject("music").AddComponent<BGMManager>();
            music.audioSource = music.gameObject.AddComponent<AudioSource>();
            music.bgmClips = new[] { AudioClip.Create("only", 44100, 1, 44100, false) };
            music.bgmIndex = 1;
        });
        var log = play.Do("wait 2");
        // The bad index is logged, and the audio source stays silent after two seconds.
        Assert.Contains("Invalid BGM index: 1", log);
        Assert.False(music.audioSource.isPlaying);
    }
}

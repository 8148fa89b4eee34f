/*
 * Drives a fresh Host per test with the commands a player types and checks the text that show
 * prints. Where a test redirects Console.Error to a StringWriter, it also checks the messages
 * written there. Create puts player 1 into room "arena" with Nacional and Join brings player 2 in
 * with Junior. Close holds player 1's Vertical axis at 1 for 84 frames after 30 idle ones. Tests
 * chain these before their own commands. Line picks one object's line from show output and
 * Position its coordinates, so asserts compare positions, slider values, prefs and animator
 * parameters as text.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class GameTests
{
    /// <summary>
    /// The opening wait is needed because type finds only active objects and the lobby inputs
    /// appear only after some frames. wait 1 lets the OnJoinedRoom that CreateRoom queues run
    /// before the pick.
    /// </summary>
    const string Create = "wait 3; 1 type CreateInput arena; 1 click CreateRoom; wait 1; 1 click Nacional; wait 3; ";
    /// <summary>
    /// No opening wait: Create's frames also ran player 2's world, so its lobby is ready.
    /// </summary>
    const string Join = "2 type JoinInput arena; 2 click JoinRoom; wait 1; 2 click Junior; wait 3; ";
    /// <summary>
    /// Only player 1 moves, and the axis is set back to 0 at the end because axes persist between
    /// frames.
    /// </summary>
    const string Close = "wait 30; 1 axis Vertical 1; wait 84; 1 axis Vertical 0; ";
    readonly Host host = new Host();

    // Runs the host's commands, ';' between them; returns what the last `show` printed.
    string Run(string commands) => commands.Split(';').Select(c => host.Run(c.Trim())).LastOrDefault(o => o != "") ?? "";

    /// <summary>
    /// Matches the name followed by " (", so "Local player" skips "Local player/FollowTarget (…";
    /// First throws when no line matches.
    /// </summary>
    static string Line(string shown, string name) => shown.Split('\n').First(l => l.StartsWith(name + " ("));

    /// <summary>
    /// Takes the text inside the first brackets, e.g. "CircleParticle (1, 2, 3) …" gives "1, 2, 3".
    /// </summary>
    static string Position(string shown, string name) => Line(shown, name).Split('(', ')')[1];

    [Fact]
    public void ConnectingOpensTheLobbyForBothPlayers()
    {
        // The leading newline ties the match to the start of a line, not the end of a longer path.
        Assert.Contains("\nLoadingScreen (", Run("wait 1; 1 show"));
        Run("wait 3");
        foreach (var player in "12") {
            // Skip(2) drops the scene and prefs lines; the empty string after the last newline is
            // filtered out.
            var objects = Run(player + " show").Split('\n').Skip(2).Where(l => l != "").Select(l => l.Split(' ')[0]);
            Assert.Equal(new[] { "LobbyScreen", "LobbyScreen/CreateInput", "LobbyScreen/JoinInput", "CreateAndJoinRooms" }, objects);
        }
    }

    [Fact]
    public void CreatingARoomAndPickingNacionalLoadsTheGame()
    {
        Assert.Contains("\nCharacterSelectionScreen (", Run("wait 3; 1 type CreateInput arena; 1 click CreateRoom; wait 1; 1 show"));
        Assert.EndsWith("sprite brandy", Line(Run("1 click Nacional; 1 show"), "CharacterSelectionScreen/ImageBrandy"));
        Assert.StartsWith("scene Game, room arena with players 1\nprefs PrefabIndex=0\n", Run("wait 3; 1 show"));
    }

    [Fact]
    public void JoiningARoomByNameAndPickingJuniorLoadsTheGame()
    {
        Run(Create);
        Assert.EndsWith("sprite felipe", Line(Run("2 type JoinInput arena; 2 click JoinRoom; wait 1; 2 click Junior; 2 show"), "CharacterSelectionScreen/ImageFelipe"));
        Assert.StartsWith("scene Game, room arena with players 1 2\nprefs PrefabIndex=2\n", Run("wait 3; 2 show"));
    }

    [Fact]
    public void EachWorldSpawnsItsOwnFighterAndACopyOfTheOther()
    {
        var log = new StringWriter();
        // Console.SetError is global, so the log collects everything written to standard error
        // from here on, including World.Call's exception lines.
        Console.SetError(log);
        var first = Run(Create + "1 show");
        Assert.StartsWith("Local player (8, 1.97, 3)", Line(first, "Local player"));
        Run("2 type JoinInput arena; 2 click JoinRoom; wait 1; 2 click Millos");
        Assert.EndsWith("sprite diesex", Line(Run("2 show"), "CharacterSelectionScreen/ImageDiego"));
        var second = Run("wait 2; 2 show");
        Assert.StartsWith("Local player (-7, 1.99, 3)", Line(second, "Local player"));
        Assert.EndsWith("follows Local player/FollowTarget, looks at nothing playing diegoTheme", Line(second, "VirtualCamera"));
        first = Run("wait 2; 1 show");
        second = Run("2 show");
        // Each world shows the other's fighter as a "(Clone)" object and never a clone of its own.
        Assert.Contains("\ndiego(Clone) (", first);
        Assert.DoesNotContain("brandy(Clone)", first);
        Assert.Contains("\nbrandy(Clone) (", second);
        Assert.DoesNotContain("diego(Clone)", second);
        Assert.EndsWith("follows Local player/FollowTarget, looks at diego(Clone)/FollowTarget playing brandyTheme", Line(first, "VirtualCamera"));
        foreach (var shown in new[] { first, second })
            Assert.All(new[] { "HealthBarPlayer", "HealthBarOpponent" }, bar => Assert.EndsWith("value 100", Line(shown, "VirtualCamera/Canvas/" + bar)));
        // World.Call logs an exception as "Type: message (Class.Method)", so this checks that
        // PlayerController.Start threw nothing.
        Assert.DoesNotContain("PlayerController.Start", log.ToString());
    }

    [Fact]
    public void FailedJoinsAndCreatesLeaveThePlayerChoosing()
    {
        var log = new StringWriter();
        Console.SetError(log);
        Run(Create + "wait 3; 2 type JoinInput nowhere; 2 click JoinRoom; 2 click Nacional; wait 3");
        Assert.Contains("JoinRoom failed: no room \"nowhere\"", log.ToString());
        // type with no text empties JoinInput, so the JoinRoom below has no name.
        var shown = Run("2 type JoinInput; 2 click Junior; 2 show");
        Assert.StartsWith("scene Lobby\nprefs PrefabIndex=0\n", shown);
        Assert.Contains("\nCharacterSelectionScreen (", shown);
        // An Image with no sprite prints "sprite " and nothing after, so ImageFelipe still has no
        // sprite after the Junior click.
        Assert.EndsWith("sprite ", Line(shown, "CharacterSelectionScreen/ImageFelipe"));
        shown = Run("2 click JoinRoom; 2 click Nacional; wait 3; 2 show");
        Assert.Contains("JoinRoom failed: a room name is required", log.ToString());
        Assert.StartsWith("scene Lobby\n", shown);
        host.Run("2 type CreateInput arena");
        Assert.StartsWith("scene Lobby\n", Run("2 click CreateRoom; 2 click Nacional; wait 3; 2 show"));
        Assert.Contains("CreateRoom failed: a room named \"arena\" already exists", log.ToString());
    }

    [Fact]
    public void FightersMoveAndFaceEachOtherInBothWorlds()
    {
        // Player 1 moves alone before player 2 joins; the axis goes back to 0 before Join, since
        // axes persist.
        Assert.StartsWith("Local player (13, 0, 3) facing 90", Line(Run(Create + "1 axis Horizontal 1; wait 30; 1 show"), "Local player"));
        var first = Run("1 axis Horizontal 0; " + Join + "wait 30; 1 axis Vertical 1; wait 30; 1 show");
        Assert.StartsWith("Local player (8, 0, 3) facing -90 Horizontal=0 Vertical=1", Line(first, "Local player"));
        Assert.StartsWith("felipe(Clone) (-7, 0, 3) facing 90", Line(first, "felipe(Clone)"));
        Assert.EndsWith("looks at felipe(Clone)/FollowTarget playing brandyTheme", Line(first, "VirtualCamera"));
        Assert.StartsWith("brandy(Clone) (8, 0, 3) facing -90", Line(Run("2 show"), "brandy(Clone)"));
        Assert.StartsWith("Local player (7.92, 0, 4.66)", Line(Run("1 axis Vertical 0; 1 axis Horizontal 1; wait 10; 1 show"), "Local player"));
    }

    [Fact]
    public void AttacksWithinReachHurtTheOpponentOnBothScreens()
    {
        var first = Run(Create + Join + Close + "1 key O; wait 1; 1 key P; wait 5; 1 show");
        Assert.EndsWith("value 95", Line(first, "VirtualCamera/Canvas/HealthBarOpponent"));
        Assert.EndsWith("one-shot punch", Line(first, "Local player"));
        Assert.EndsWith("one-shot hpunch", Line(Run("1 key P; wait 6; 1 show"), "Local player"));
        first = Run("1 key K; wait 6; 1 show");
        Assert.EndsWith("value 70", Line(first, "VirtualCamera/Canvas/HealthBarOpponent"));
        Assert.EndsWith("one-shot kick", Line(first, "Local player"));
        var second = Run("2 show");
        Assert.EndsWith("value 70", Line(second, "VirtualCamera/Canvas/HealthBarPlayer"));
        Assert.EndsWith("GetHit=True LowHit=True", Line(second, "Local player"));
        Assert.EndsWith("Punch=True HPunch=True Kick=True", Line(second, "brandy(Clone)"));
    }

    [Fact]
    public void AHitPlaysTheEffectAtTheFistAndFadesItInExpo()
    {
        var shown = Run(Create + Join + Close + "1 key P; wait 3; 1 show");
        Assert.Equal(Position(shown, "Local player/HPunchPosition1"), Position(shown, "CircleParticle"));
        Assert.EndsWith("playing alpha 1", Line(shown, "CircleParticle"));
        Assert.EndsWith("alpha 0.75", Line(Run("wait 12; 1 show"), "CircleParticle"));
        Assert.EndsWith("alpha 0", Line(Run("wait 3; 1 show"), "CircleParticle"));
    }

    [Fact]
    public void ReachAndGuardDecideWhetherAHitCounts()
    {
        // Without Close, a kick after 30 frames leaves the opponent at full health.
        Assert.EndsWith("value 100", Line(Run(Create + Join + "wait 30; 1 key K; wait 6; 1 show"), "VirtualCamera/Canvas/HealthBarOpponent"));
        Run("1 axis Vertical 1; wait 80; 1 axis Vertical 0");
        Assert.EndsWith("value 100", Line(Run("1 key O; wait 6; 1 show"), "VirtualCamera/Canvas/HealthBarOpponent"));
        Assert.EndsWith("value 90", Line(Run("1 key P; wait 6; 1 show"), "VirtualCamera/Canvas/HealthBarOpponent"));
        // hold gives GetKeyDown(Space) for one frame only, yet Guard stays on until release gives
        // GetKeyUp.
        var second = Run("2 hold Space; wait 2; 2 axis Vertical 1; 1 key K; wait 6; 2 show");
        Assert.EndsWith("value 90", Line(second, "VirtualCamera/Canvas/HealthBarPlayer"));
        Assert.StartsWith("Local player (-7, 0, 3) facing 90 Horizontal=0 Vertical=1", Line(second, "Local player"));
        Assert.EndsWith("Guard=True one-shot guard", Line(second, "Local player"));
        Assert.Contains("Guard=True", Line(Run("1 show"), "felipe(Clone)"));
        second = Line(Run("2 release Space; wait 3; 2 show"), "Local player");
        Assert.Contains("Guard=False", second);
        Assert.DoesNotContain("(-7, 0, 3)", second);
    }

    [Fact]
    public void TheWinnerAndLoserStandOnTheWinScreen()
    {
        Run(Create + Join + Close + string.Concat(Enumerable.Repeat("1 key K; wait 6; ", 6)));
        Assert.EndsWith("Kick=True win=True one-shot kick", Line(Run("1 key K; wait 1; 1 show"), "Local player"));
        Assert.Contains("lose=True", Line(Run("wait 1; 2 show"), "Local player"));
        // The expected prefs differ between the worlds only in the order of WinnerName and
        // LoserName, and StartsWith compares that order too.
        foreach (var (player, prefs) in new[] { ("1", "PrefabIndex=0 LoserName=felipe WinnerName=brandy"), ("2", "PrefabIndex=2 WinnerName=brandy LoserName=felipe") }) {
            var shown = Run($"wait 1; {player} show");
            Assert.StartsWith($"scene Winscreen, room arena with players 1 2\nprefs {prefs}\nWinscreen (0, 0, 0)\nWinner (2, 1, 2)\n", shown);
            Assert.Contains("\nLoser (1, 1, 1)\n", shown);
        }
    }
}

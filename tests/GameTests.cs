/*
 * Runs each scene that Scenes registers through whole frames and checks the result through the
 * same objects and console lines that Program's status reads. The constructor gives each test its
 * own record folder and captured output. Load, Until, Play and Finish drive the frames, and the
 * asserts read the timer, record, stages, cookies, player, crate, camera, sounds, presence and
 * menu. The worked positions come from the layout Scenes.Game builds: cookies at x 3, 6 and 22.5,
 * spikes at 13, the crate at 19, the wall at 21 and the fall zone left of x -5.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Discord;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the start's scenes frame by frame, with record.json in a temporary folder.
public class GameTests
{
    /// <summary>
    /// Gets every Console line, including the sound, particle, animator and presence lines that the
    /// asserts search.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    readonly string recordPath;

    public GameTests()
    {
        // Quit runs while persistentDataPath still names the previous test's folder. Only after
        // that does this test switch to a new empty folder, so no record.json exists unless the
        // test writes one.
        Application.Quit();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        recordPath = Path.Combine(Application.persistentDataPath, "record.json");
        Console.SetOut(output);
        Scenes.Register();
    }

    string Printed => output.ToString();
    /// <summary>
    /// Matches its argument as a regular expression. The strings passed here contain no special
    /// characters, so each one counts literal occurrences.
    /// </summary>
    int Count(string line) => Regex.Matches(Printed, line).Count;
    static float[] IconAlphas() => GameManager.Instance.cookieContainer.transform.Cast<Transform>().Select(t => t.GetComponent<Image>().color.a).ToArray();

    static void Load(int index)
    {
        // One frame after loading lets the new scene's objects start before the test reads them.
        SceneManager.LoadScene(index);
        Engine.Frame(false);
    }

    static void Until(Func<bool> done, KeyCode key)
    {
        // Stops as soon as done holds, or after at most 600 frames. The key goes down on the first
        // frame and stays held.
        for (int i = 0; i < 600 && !done(); i++)
        {
            Engine.Frame(i == 0, key);
        }
    }

    // Enough cookies and the player past the last playable stage's x: two stages pass and the run ends.
    static void Finish()
    {
        // Three cookies and x 24 meet stage 0 (2 cookies, x 9) and stage 1 (3 cookies, x 22)
        // within the three frames.
        GameManager.Instance.cookies = 3;
        PlayerController.Instance.transform.position = new Vector3(24, 0.5f, 0);
        Scenes.Play("none", 3);
    }

    [Fact]
    public void TimeAndRecordShowMinutesSecondsAndHundredths()
    {
        Load(1);
        GameManager game = GameManager.Instance;
        FieldInfo time = typeof(GameManager).GetField("timeFloat", BindingFlags.Instance | BindingFlags.NonPublic);
        // 83.456 s is 1 min 23.456 s, and the expected text "01:23.45" drops the thousandth rather
        // than rounding.
        time.SetValue(game, 83.456f);
        game.record = 83.456f;
        Assert.Equal(("01:23.45", "01:23.45"), (game.GetTimeString(false), game.GetRecordString()));
        time.SetValue(game, 83.6f);
        // With true, the test expects 83.6 s to show its seconds cut to a multiple of ten and zero
        // hundredths.
        Assert.Equal("01:20.00", game.GetTimeString(true));
    }

    [Fact]
    public void StartBeginsAtStageZeroWithTheStoredRecordAndWithoutDiscordOnlyItsWarning()
    {
        // The record file holds one JSON object with the best time in seconds under "value".
        File.WriteAllText(recordPath, "{\"value\":83.456}");
        Load(1);
        Scenes.Play("none", 30);
        Assert.Equal(0, GameManager.Instance.actualStage);
        Assert.Equal(83.456f, GameManager.Instance.record);
        Assert.Equal(new[] { 0.3f, 0.3f }, IconAlphas());
        Assert.Matches(@"^00:00\.(49|50)$", GameManager.Instance.timeText.text);
        Assert.Contains("warning: Discord n'est pas en cours d'exécution", Printed);
        // The match is case-sensitive, so the warning's capital "Discord" does not count here.
        // Only lowercase presence or disconnect lines would fail this assert.
        Assert.DoesNotContain("discord", Printed);
    }

    [Fact]
    public void ArrowsRunAndFlipAndSpaceJumps()
    {
        Load(1);
        Scenes.Play("LeftArrow", 30);
        PlayerController player = PlayerController.Instance;
        // Thirty frames of LeftArrow from x 0 should leave the player between -3 and -1.
        Assert.InRange(player.transform.position.x, -3f, -1f);
        Assert.True(player.GetComponentInChildren<SpriteRenderer>().flipX);
        Assert.Contains("sound Step", Printed);
        Scenes.Play("RightArrow", 30);
        Assert.False(player.GetComponentInChildren<SpriteRenderer>().flipX);
        Scenes.Play("Space", 1);
        // A single Space frame starts the jump, and ten more frames let it rise to between 1.5 and
        // 3.
        Scenes.Play("none", 10);
        Assert.InRange(player.transform.position.y, 1.5f, 3f);
        Assert.Equal(1, Count("sound Jump"));
    }

    [Fact]
    public void SecondJumpIsRefusedInTheAirAndAllowedAfterLanding()
    {
        Load(1);
        Scenes.Play("Space", 1);
        Scenes.Play("none", 10);
        // The second Space comes while the player is still in the air, so the Jump count must stay
        // at 1.
        Scenes.Play("Space", 1);
        Assert.Equal(1, Count("sound Jump"));
        Scenes.Play("none", 120);
        // After 120 frames the player has landed, and Mouse0 is expected to jump as well.
        Scenes.Play("Mouse0", 1);
        Assert.Equal(2, Count("sound Jump"));
    }

    [Fact]
    public void CookieCountsOnceLightsAnIconAndGoes()
    {
        Load(1);
        // Walking right from x 0 reaches the first cookie at x 3.
        Until(() => GameManager.Instance.cookies == 1, KeyCode.RightArrow);
        Assert.Equal(new[] { 1f, 0.3f }, IconAlphas());
        // The three lines must appear in exactly this order, one right after another.
        Assert.Contains("particles Crumbs loop False\nanimator CookieSprite trigger pickup\nsound PickupCookie", Printed);
        Scenes.Play("none", 150);
        Assert.NotNull(GameObject.Find("Cookie1"));
        // The cookie still exists 150 frames after pickup but is gone within 20 more.
        Scenes.Play("none", 20);
        Assert.Null(GameObject.Find("Cookie1"));
        Assert.Equal(1, GameManager.Instance.cookies);
    }

    [Fact]
    public void PassingAStageMovesRespawnIconsCameraAndSky()
    {
        Load(1);
        // Stage 1 is reached after both cookies at x 3 and 6 and after passing x 9. Cookies carry
        // over, so two of the three new icons are lit.
        Until(() => GameManager.Instance.actualStage == 1, KeyCode.RightArrow);
        Assert.Equal(new[] { 1f, 1f, 0.3f }, IconAlphas());
        // Three hundred frames give the camera time to reach the new stage position.
        Scenes.Play("none", 300);
        Stage stage = GameManager.Instance.stages[1];
        Assert.Equal(stage.camPosition, Camera.main.transform.position);
        Assert.Equal(stage.camPosition, ShakeManager.Instance.originalPosition);
        // Only the green channel is compared, to three decimals.
        Assert.Equal(stage.skyColor.g, Camera.main.backgroundColor.g, 3);
    }

    [Fact]
    public void SpikesAndRRestartTheStageKeepingCookies()
    {
        Load(1);
        Until(() => GameManager.Instance.actualStage == 1, KeyCode.RightArrow);
        // Still walking right from the stage 1 respawn at x 10, the player reaches the spikes at x
        // 13.
        Until(() => Printed.Contains("sound Death"), KeyCode.RightArrow);
        Assert.Equal(new Vector3(10, 0.5f, 0), PlayerController.Instance.transform.position);
        Assert.Equal(2, GameManager.Instance.cookies);
        Assert.Contains("animator DeathScreen trigger Death", Printed);
        // A single R frame is expected to restart the same way the spikes do, playing Death a
        // second time.
        Scenes.Play("R", 1);
        Assert.Equal(2, Count("sound Death"));
    }

    [Fact]
    public void CrateSlidesAwayFromThePlayerUnlessTheWallIsThereAndComesBackOnRestart()
    {
        Load(1);
        Transform crate = GameObject.Find("Crate").transform;
        // From x 17 the player walks right into the crate at 19, which slides one unit to 20. Its
        // right edge then meets the wall's left edge at 20.5, so a second push leaves it there.
        PlayerController.Instance.transform.position = new Vector3(17, 0.5f, 0);
        Until(() => Printed.Contains("sound PushBox"), KeyCode.RightArrow);
        Scenes.Play("none", 60);
        Assert.Equal(new Vector3(20, 0.5f, 0), crate.position);
        // Stepping back before pushing again makes a new push, and the test expects its PushBox
        // sound.
        Scenes.Play("LeftArrow", 20);
        Until(() => Count("sound PushBox") == 2, KeyCode.RightArrow);
        Scenes.Play("none", 60);
        Assert.Equal(new Vector3(20, 0.5f, 0), crate.position);
        // Each push from the left plays LeftPush, so both right pushes count.
        Assert.Equal(2, Count("particles LeftPush play"));
        Scenes.Play("R", 1);
        // R returns the crate to its start at x 19.
        Assert.Equal(new Vector3(19, 0.5f, 0), crate.position);
        // From x 20.1, on the crate's right, a push left moves it to 18 and plays RightPush.
        PlayerController.Instance.transform.position = new Vector3(20.1f, 0.5f, 0);
        Until(() => Count("sound PushBox") == 3, KeyCode.LeftArrow);
        Scenes.Play("none", 60);
        Assert.Equal(new Vector3(18, 0.5f, 0), crate.position);
        Assert.Contains("particles RightPush play", Printed);
    }

    [Fact]
    public void FinishStopsTheTimerAndKeepsTheBestTime()
    {
        Load(1);
        Scenes.Play("none", 60);
        Finish();
        GameManager game = GameManager.Instance;
        Assert.True(game.gg.activeSelf);
        Assert.Contains("video EndVideo play", Printed);
        string time = game.timeText.text;
        Scenes.Play("none", 30);
        Assert.Equal(time, game.timeText.text);
        Application.Quit();
        Load(1);
        // About 60 frames of play give a time of 1 to 1.1 s. Quitting and loading again must bring
        // that value back from the file.
        Assert.InRange(GameManager.Instance.record, 1f, 1.1f);
        Assert.Equal(game.record, GameManager.Instance.record);
    }

    [Fact]
    public void SlowerFinishKeepsTheStoredRecord()
    {
        File.WriteAllText(recordPath, "{\"value\":0.5}");
        Load(1);
        Scenes.Play("none", 60);
        Finish();
        Assert.Equal(0.5f, GameManager.Instance.record);
        // The slower run must leave both the in-memory record and the file text unchanged.
        Assert.Equal("{\"value\":0.5}", File.ReadAllText(recordPath));
    }

    [Fact]
    public void ShakeOffsetsTheCameraThenReturnsItToRest()
    {
        Load(1);
        Scenes.Play("none", 1);
        Vector3 rest = ShakeManager.Instance.originalPosition;
        // The test treats the second argument as the largest offset on each axis, which is why the
        // range stops at 0.2001.
        ShakeManager.Instance.Shake(0.5f, 0.2f);
        Scenes.Play("none", 1);
        Vector3 offset = Camera.main.transform.position - rest;
        Assert.NotEqual(Vector3.zero, offset);
        Assert.InRange(Math.Max(Math.Abs(offset.x), Math.Abs(offset.y)), 0f, 0.2001f);
        Scenes.Play("none", 30);
        // After 30 frames the camera must sit exactly at its rest position again.
        Assert.Equal(rest, Camera.main.transform.position);
    }

    [Fact]
    public void EachSoundGetsItsSourceAndPlaysByName()
    {
        Load(1);
        // Index 1 is Step because of the order of the sound names in Scenes.Game.
        Sound step = AudioManager.Instance.sounds[1];
        Assert.Equal((step.clip, 0.5f, 1f, false), (step.source.clip, step.source.volume, step.source.pitch, step.source.loop));
        AudioManager.Instance.Play("Step");
        Assert.Contains("sound Step", Printed);
    }

    [Fact]
    public void MenuButtonLoadsTheGame()
    {
        Load(0);
        // The argument 1 is the Game entry's build index.
        GameObject.Find("Play").SendMessage("ChangeSceneByIndex", 1);
        Engine.Frame(false);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Null(GameObject.Find("Play"));
    }

    [Fact]
    public void FallingReloadsWithTheTimerFromZeroAndTheRecordKept()
    {
        File.WriteAllText(recordPath, "{\"value\":83.456}");
        Load(1);
        GameManager first = GameManager.Instance;
        // Walking left from x 0 leads past the ground's edge at -5 into the fall zone. The old
        // manager compares equal to null once the reload destroys it.
        Until(() => first == null, KeyCode.LeftArrow);
        Scenes.Play("none", 1);
        // One frame after the reload, the timer shows it restarted from zero.
        Assert.Equal("00:00.01", GameManager.Instance.timeText.text);
        Assert.Equal(83.456f, GameManager.Instance.record);
    }

    [Fact]
    public void DiscordShowsThePresenceRefreshesItAndClearsItAtQuit()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Discord");
        // A copy of sleep named Discord gives the game a running process by that name for 60
        // seconds. The finally block kills it even when an assert fails.
        File.Copy("/bin/sleep", path);
        using Process discord = Process.Start(path, "60");
        try
        {
            Load(1);
            Scenes.Play("none", 1);
            Discord.Activity shown = ActivityManager.presence.Value;
            // With no stored record, the presence shows dashes in place of a best time.
            Assert.Equal(("Record : --:--.--", "Actuel (0%) : 00:00.00", "1_6", "Level 1/6"), (shown.State, shown.Details, shown.Assets.SmallImage, shown.Assets.SmallText));
            // The presence start time must be within five seconds of now.
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - shown.Timestamps.Start, 0, 5);
            GameObject.Find("FallZone").SendMessage("Reload");
            Scenes.Play("none", 1);
            GameManager.Instance.cookies = 1;
            Scenes.Play("none", 300);
            Assert.Equal("Actuel (33%) : 00:05.00", ActivityManager.presence.Value.Details);
            // By this point the test expects exactly two presence updates in the output.
            Assert.Equal(2, Count("discord presence:"));
            Application.Quit();
            Assert.Null(ActivityManager.presence);
            // Quitting must clear the presence before the client is disposed, in that order and at
            // the very end of the output.
            Assert.EndsWith("Rich Presence effacé !\ndiscord disconnected\n", Printed);
        }
        finally
        {
            discord.Kill();
            discord.WaitForExit();
        }
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrTheError()
    {
        Load(0);
        GameObject sample = GameObject.Find("DropdownSample");
        // With the dropdowns as built (0, and -1 for the one with a placeholder), the button shows
        // the error.
        sample.SendMessage("OnButtonClick");
        Assert.Equal("Error: Please make a selection", GameObject.Find("Result").GetComponent<TMP_Text>().text);
        GameObject.Find("Dropdown").GetComponent<TMP_Dropdown>().value = 1;
        GameObject.Find("DropdownWithPlaceholder").GetComponent<TMP_Dropdown>().value = 2;
        sample.SendMessage("OnButtonClick");
        Assert.Equal("Selected values:\n1 - 2", GameObject.Find("Result").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void OnValidatePreviewsTheWantedStage()
    {
        Load(1);
        GameManager game = GameManager.Instance;
        (game.stageWanted, game.changeStage) = (2, true);
        // SendMessage calls OnValidate directly, with no frame in between, so the camera must
        // already show stage 2. The flag must also come back reset to false.
        game.gameObject.SendMessage("OnValidate");
        Assert.Equal(game.stages[2].camPosition, Camera.main.transform.position);
        Assert.Equal(game.stages[2].skyColor, Camera.main.backgroundColor);
        Assert.False(game.changeStage);
    }
}

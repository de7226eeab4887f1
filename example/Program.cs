// The start: the host's part and no more. It sets the project's layers, registers the build list (Menu at
// index 0, Game at 1) as methods that create each scene's objects from src/'s scripts with the fields a
// scene would hold, loads the Menu and plays commands read from standard input, one status line after each.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    public static void Register()
    {
        // The order of these names sets the layers that NameToLayer finds for the player and
        // ground objects in Game.
        LayerMask.names = new[] { "Default", "Player", "Ground" };
        // Clearing first keeps the list at two entries however many times Register runs, and each
        // test's constructor runs it again.
        SceneManager.scenes.Clear();
        SceneManager.scenes.Add(("Menu", Menu));
        SceneManager.scenes.Add(("Game", Game));
    }

    /// <summary>
    /// The position is local to the parent, so a child's x and y are offsets. GroundCheck at (0,
    /// -0.5) under the player sits half a unit below the player's centre.
    /// </summary>
    static GameObject Make(string name, float x = 0, float y = 0, GameObject parent = null)
    {
        GameObject made = new GameObject(name);
        // With no parent given, this sets a null parent and the object stays at the root.
        made.transform.parent = parent?.transform;
        made.transform.localPosition = new Vector3(x, y, 0);
        return made;
    }

    /// <summary>
    /// Collider2D here takes its size directly. A trigger box detects overlaps instead of blocking
    /// movement.
    /// </summary>
    static Collider2D Box(GameObject owner, float width, float height, bool isTrigger = false)
    {
        Collider2D box = owner.AddComponent<Collider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = isTrigger;
        return box;
    }

    // A private [SerializeField], set as the scene's data would set it.
    static void Serialize(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);

    static void Menu()
    {
        // The camera sits at z -10, in front of the z 0 plane where every object is made.
        Make("Main Camera").AddComponent<Camera>().transform.localPosition = new Vector3(0, 0, -10);
        Make("Play").AddComponent<ChangeScene>();
        DropdownSample sample = Make("DropdownSample").AddComponent<DropdownSample>();
        // Status and the tests find this text by its name, Result.
        Serialize(sample, "text", Make("Result", parent: sample.gameObject).AddComponent<TextMeshProUGUI>());
        Serialize(sample, "dropdownWithoutPlaceholder", Make("Dropdown").AddComponent<TMP_Dropdown>());
        TMP_Dropdown withPlaceholder = Make("DropdownWithPlaceholder").AddComponent<TMP_Dropdown>();
        // Minus one means nothing is picked. The menu test expects the button to show its error
        // while this stays at -1.
        withPlaceholder.value = -1;
        Serialize(sample, "dropdownWithPlaceholder", withPlaceholder);
    }

    static void Game()
    {
        // Cookies count across stages. The two at x 3 and 6 meet stage 0's 2 before x 9, and the
        // one at 22.5 makes stage 1's 3. Stage 2's x 1000 lies far past the ground's right edge at
        // 40.
        Stage[] stages =
        {
            new Stage { cookiesNeeded = 2, xPlayerNeeded = 9, playerRespawn = new Vector2(0, 0.5f), skyColor = new Color(0.5f, 0.8f, 1), camPosition = new Vector3(4, 2, -10) },
            new Stage { cookiesNeeded = 3, xPlayerNeeded = 22, playerRespawn = new Vector2(10, 0.5f), skyColor = new Color(1, 0.6f, 0.4f), camPosition = new Vector3(17, 2, -10) },
            new Stage { cookiesNeeded = 3, xPlayerNeeded = 1000, playerRespawn = new Vector2(24, 0.5f), skyColor = new Color(0.1f, 0.1f, 0.3f), camPosition = new Vector3(30, 2, -10) },
        };
        GameObject camera = Make("Main Camera");
        // Starting at stage 0's camera position and sky colour makes the first frame match stage
        // 0.
        camera.transform.localPosition = stages[0].camPosition;
        camera.AddComponent<Camera>().backgroundColor = stages[0].skyColor;
        camera.AddComponent<ShakeManager>();
        // Sound order matters, because the tests read index 1 as Step, the only one at half
        // volume.
        Make("AudioManager").AddComponent<AudioManager>().sounds = new[] { "Jump", "Step", "Death", "PickupCookie", "PushBox" }
            .Select(n => new Sound { name = n, clip = new AudioClip { name = n }, volume = n == "Step" ? 0.5f : 1f }).ToArray();

        GameObject canvas = Make("Canvas");
        GameManager gameManager = Make("GameManager").AddComponent<GameManager>();
        gameManager.stages = stages;
        gameManager.camSpeed = 5;
        gameManager.cookiePrefab = Make("CookieIcon").AddComponent<Image>().gameObject;
        // An alpha of 0.3 marks an icon unlit. Status and the tests count an icon as lit only at
        // alpha 1.
        gameManager.cookiePrefab.GetComponent<Image>().color = new Color(1, 1, 1, 0.3f);
        gameManager.cookieContainer = Make("Cookies", parent: canvas);
        gameManager.deathAnim = Make("DeathScreen", parent: canvas).AddComponent<Animator>();
        gameManager.videoPlayer = Make("EndVideo", parent: canvas).AddComponent<VideoPlayer>();
        gameManager.timeText = Make("Time", parent: canvas).AddComponent<TextMeshProUGUI>();
        gameManager.gg = Make("gg", parent: canvas);
        // The end screen stays hidden until a run finishes.
        gameManager.gg.SetActive(false);
        // Starts after GameManager, so its first presence shows stage 0.
        Make("Discord").AddComponent<DiscordController>().clientId = 100000000000000001;

        // Centred at y 0.5 with a box one unit tall, the player rests with its bottom on the
        // ground's top at y 0.
        GameObject player = Make("Player", 0, 0.5f);
        player.layer = LayerMask.NameToLayer("Player");
        player.AddComponent<Rigidbody2D>();
        Box(player, 0.8f, 1);
        Make("Sprite", parent: player).AddComponent<SpriteRenderer>();
        PlayerController controller = player.AddComponent<PlayerController>();
        (controller.speed, controller.moveLearping, controller.jumpForce, controller.stepLength, controller.stepDelay) = (5, 0.1f, 420, 0.5f, 0.25f);
        // The 0.2-tall trigger spans world y -0.1 to 0.1 while the player stands at 0.5, so it
        // overlaps the ground's top at y 0.
        Box(Make("GroundCheck", 0, -0.5f, player), 0.7f, 0.2f, true).gameObject.AddComponent<GroundCheck>();

        int ground = LayerMask.NameToLayer("Ground");
        // Centred at 17.5 and 45 wide, the ground spans x -5 to 40. The wall stands on it, with
        // its left edge at 20.5.
        Box(Make("Ground", 17.5f, -0.5f), 45, 1).gameObject.layer = ground;
        Box(Make("Wall", 21, 0.5f), 1, 1).gameObject.layer = ground;
        // The zone covers x -11 to -5 and y -8 to -4, below and left of the ground's left end.
        Box(Make("FallZone", -8, -6), 6, 4, true).gameObject.AddComponent<Restart>();
        // The spikes at x 13 lie between stage 1's respawn at 10 and its goal at 22.
        Box(Make("Spikes", 13, 0.25f), 1, 0.5f, true).gameObject.AddComponent<Killable>();
        float[] cookies = { 3, 6, 22.5f };
        for (int i = 0; i < cookies.Length; i++)
        {
            // The cookies are named Cookie1 to Cookie3, and the tests look up Cookie1 by name.
            GameObject cookie = Make("Cookie" + (i + 1), cookies[i], 0.5f);
            Box(cookie, 0.5f, 0.5f, true);
            cookie.AddComponent<Cookie>();
            Make("Crumbs", parent: cookie).AddComponent<ParticleSystem>();
            Make("CookieSprite", parent: cookie).AddComponent<Animator>();
        }
        GameObject crate = Make("Crate", 19, 0.5f);
        Box(crate, 1, 1);
        // The second box is a trigger reaching 0.1 past each side of the 1-wide solid box, while
        // the wall at x 21 limits a push to the right to one unit.
        Box(crate, 1.2f, 0.8f, true);
        MovableObject movable = crate.AddComponent<MovableObject>();
        movable.moveSpeed = 10;
        // The mask holds only the ground layer's bit. If that layer is index 2, its value is 4.
        movable.groundLayer = new LayerMask { value = 1 << ground };
        // LeftPush sits on the crate's left side, and the tests expect it to play when the crate
        // is pushed right.
        movable.leftPush = Make("LeftPush", -0.5f, 0, crate).AddComponent<ParticleSystem>();
        movable.rightPush = Make("RightPush", 0.5f, 0, crate).AddComponent<ParticleSystem>();
    }

    // Holds the keys ("LeftArrow+Space", or "none") for that many frames; they go down on the first.
    public static void Play(string keys, int frames)
    {
        // Each name between plus signs goes through Enum.Parse, so an unknown key name throws
        // before any frame runs.
        KeyCode[] held = keys == "none" ? new KeyCode[0] : keys.Split('+').Select(Enum.Parse<KeyCode>).ToArray();
        for (int i = 0; i < frames; i++)
        {
            // The first argument is true only on frame 0, marking the keys as just pressed. Later
            // frames keep them held.
            Engine.Frame(i == 0, held);
        }
    }

    public static string Status()
    {
        string scene = SceneManager.GetActiveScene().name;
        // In the menu, the status is only the sample's result text.
        if (scene == "Menu") return $"[Menu] sample: {GameObject.Find("Result").GetComponent<TMP_Text>().text}";
        GameManager game = GameManager.Instance;
        PlayerController player = PlayerController.Instance;
        Image[] icons = game.cookieContainer.transform.Cast<Transform>().Select(t => t.GetComponent<Image>()).ToArray();
        Camera camera = Camera.main;
        // An icon counts as lit only at alpha exactly 1. The facing reading comes from the
        // sprite's flipX.
        return $"[Game] time {game.timeText.text} record {game.GetRecordString()} stage {game.actualStage} cookies {game.cookies} icons lit {icons.Count(i => i.color.a == 1)}/{icons.Length}"
            + $" player {player.transform.position} grounded {player.isGrounded} facing {(player.GetComponentInChildren<SpriteRenderer>().flipX ? "left" : "right")}"
            + $" crate {GameObject.Find("Crate").transform.position} camera {camera.transform.position} sky {camera.backgroundColor}"
            + $" end screen {game.gg.activeSelf} video {game.videoPlayer.isPlaying}";
    }
}

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        // Index 0 is the Menu. The frame after loading starts its objects before the first
        // command.
        SceneManager.LoadScene(0);
        Engine.Frame(false);
        // Input ends at end of file or at a line reading quit.
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Lines with fewer than two words are skipped and print no status.
            if (words.Length < 2) continue;
            if (words[0] == "click")
            {
                // For example, "click Play ChangeSceneByIndex 1" sends that message with the
                // argument 1, and the frame that follows lets a scene load take effect.
                GameObject.Find(words[1]).SendMessage(words[2], words.Length > 3 ? int.Parse(words[3]) : null);
                Engine.Frame(false);
            }
            else if (words[0] == "pick")
            {
                // Picking only sets the value and runs no frame.
                GameObject.Find(words[1]).GetComponent<TMP_Dropdown>().value = int.Parse(words[2]);
            }
            else
            {
                // For example, "RightArrow+Space 30" holds both keys for 30 frames.
                Scenes.Play(words[0], int.Parse(words[1]));
            }
            Console.WriteLine(Scenes.Status());
        }
        // Quit runs at the end, where the tests show the Discord presence being cleared.
        Application.Quit();
    }
}

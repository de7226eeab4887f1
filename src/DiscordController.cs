/*
 * Keeps one persistent object that mirrors game progress in Discord Rich Presence. Start records
 * the start time and, only when a Discord process is found, creates the SDK client and sends a
 * first activity. Update then resends the activity every five seconds and pumps SDK callbacks,
 * reading a GameManager.Instance that is refreshed on each scene load. On quit the activity is
 * cleared, waiting for its callback, before the client is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class DiscordController : MonoBehaviour
{
    public static DiscordController Instance;

    // ID client récupéré sur le Developer Portal
    public long clientId;
    private long gameStartTimestamp;
    float timeSinceLastUpdate = 0f;

    private Discord.Discord discord;
    private Discord.ActivityManager activityManager;
    private GameManager gameManager;

    private void Awake()
    {
        // A duplicate arriving with a later scene load destroys itself, so only the first instance
        // persists.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Unix seconds, so Discord's elapsed timer runs from the first scene.
        gameStartTimestamp = GetCurrentTimestamp();
        InitializeDiscord();
    }

    private static long GetCurrentTimestamp() =>
        (long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

    private void InitializeDiscord()
    {
        try
        {
            if (IsDiscordRunning())
            {
                discord = new Discord.Discord(clientId, (ulong) Discord.CreateFlags.Default);
                activityManager = discord.GetActivityManager();
                gameManager = GameManager.Instance;
                SetRichPresence();
            }
            else
            {
                Debug.LogWarning("Discord n'est pas en cours d'exécution. Rich Presence désactivée.");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Erreur lors de l'initialisation de Discord : " + ex.Message);
        }
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
    {
        gameManager = GameManager.Instance;
    }

    private void SetRichPresence()
    {
        // A record of zero is shown as a placeholder.
        string recordTime = gameManager.record == 0 ? "--:--.--" : gameManager.GetRecordString();

        // Details gives progress as an integer percentage of the last stage's cookie goal, e.g. 30
        // of 120 cookies gives 25%; the image key pairs the one-based stage number with 6.
        Discord.Activity activity = new Discord.Activity
        {
            Type = Discord.ActivityType.Playing,
            State = "Record : " + recordTime,
            Details = "Actuel (" + (gameManager.cookies * 100 / gameManager.stages[gameManager.stages.Length - 1].cookiesNeeded) + "%) : " + gameManager.GetTimeString(true),
            Assets =
            {
                LargeImage = "cookie",
                LargeText = "Speedrun le meilleur jeu",
                SmallImage = (gameManager.actualStage + 1) + "_6",
                SmallText = "Level " + (gameManager.actualStage + 1) + "/6",
            },
            Timestamps =
            {
                Start = gameStartTimestamp
            }
        };

        activityManager.UpdateActivity(activity, result =>
        {
            if (result == Discord.Result.Ok)
            {
                Debug.Log("Rich Presence mis à jour ! ");
            }
            else
            {
                Debug.LogError("Erreur lors de la mise à jour de la Rich Presence");
            }
        });
    }
    
    private IEnumerator ClearRichPresence()
    {
        // There is nothing to clear when the SDK client was never set up.
        if (activityManager == null) yield break;

        // Variable temporaire capturé par le callback
        bool isCallbackFinished = false;

        activityManager.ClearActivity(result =>
        {
            if (result == Discord.Result.Ok)
            {
                Debug.Log("Rich Presence effacé !");
            }
            else
            {
                Debug.LogError("Erreur lors de l'effacement de la Rich Presence");
            }

            isCallbackFinished = true;
        });

        // On attend le final du callback
        // No frame runs after quit, so the SDK's callbacks are pumped here, not by Update.
        while (!isCallbackFinished) discord.RunCallbacks();
    }

    private void OnApplicationQuit()
    {
        // No frame runs after quit, so the routine is stepped here to its end.
        IEnumerator clearAndDispose = ClearAndDispose();
        while (clearAndDispose.MoveNext())
        {
        }
    }

    private IEnumerator ClearAndDispose()
    {
        // StartCoroutine runs ClearRichPresence up to its first yield, and since it yields
        // nothing, the clearing and its callback wait finish within this call, before Dispose.
        yield return StartCoroutine(ClearRichPresence());

        // The client exists only if Discord was found at start.
        discord?.Dispose();
    }

    void Update() 
    {
        if (discord == null) return;

        timeSinceLastUpdate += Time.deltaTime;

        // Limits updates to one per five seconds; the counter is reset to zero rather than
        // reduced, so any overshoot time is dropped.
        if (timeSinceLastUpdate >= 5f) 
        {
            SetRichPresence();
            timeSinceLastUpdate = 0f;
        }

        // Delivers queued SDK callbacks, such as update results.
        discord.RunCallbacks();
    }

    private static bool IsDiscordRunning()
    {
        return Process.GetProcessesByName("Discord").Length > 0;
    }
}

/*
 * Drives the level sequence. Start enters stage 0. Each frame Update checks the collected cookie
 * total and the player's x position against the current Stage's thresholds, eases the camera and
 * sky colour toward that stage's values and runs the on-screen timer. NextStage adds cookie icons,
 * gives the respawn point to PlayerController and the camera rest position to ShakeManager.
 * Reaching the last stage ends the game and saves a best time to a JSON file. ResetStage
 * broadcasts OnResetStage so subscribed objects restore themselves.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using System;
using System.IO;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and OnValidate; other components reach GetCookie and ResetStage through it.
    /// </summary>
    public static GameManager Instance;

    [Space(10)]
    public Stage[] stages;
    /// <summary>
    /// Running total over the whole game, never reset per stage, compared against each Stage's
    /// cookiesNeeded.
    /// </summary>
    [HideInInspector]
    public int cookies;


    [Header("Settings")]
    public float camSpeed;

    [Header("References")]
    public GameObject cookiePrefab;
    public GameObject cookieContainer;
    public Animator deathAnim;
    public VideoPlayer videoPlayer;
    public TMP_Text timeText;
    float timeFloat;
    public GameObject gg;


    /// <summary>
    /// Editor preview: ticking changeStage makes OnValidate move the camera to stage stageWanted
    /// and apply its sky colour, then untick the toggle.
    /// </summary>
    [Header("Debug")]
    [Range(0, 5)]
    public int stageWanted;
    public bool changeStage;

    /// <summary>
    /// Best time in seconds, loaded from disk in Awake; 0 means none is saved.
    /// </summary>
    [HideInInspector]
    public float record;

    //Privates
    List<Image> cookiesIns = new List<Image>();
    Camera cam;
    /// <summary>
    /// Index into stages; it is -1 until Start calls NextStage, which raises it to 0.
    /// </summary>
    [HideInInspector]
    public int actualStage = -1;
    /// <summary>
    /// Raised by ResetStage; PlayerController and MovableObject subscribe in OnEnable to return to
    /// their respawn or start positions.
    /// </summary>
    public static event Action OnResetStage;

    private void Awake()
    {
        Instance = this;
        record = LoadRecord();
    }

    private void OnValidate()
    {
        Instance = this;
        if (changeStage)
        {
            cam = Camera.main;
            actualStage = stageWanted;
            cam.transform.position = GetStage().camPosition;
            cam.backgroundColor = GetStage().skyColor;
            changeStage = false;
        }
    }

    private void Start()
    {
        cam = Camera.main;
        // Starting from -1 lets the first NextStage call land on stage 0 and build its cookie
        // icons from index 0.
        actualStage = -1;
        timeFloat = 0;
        NextStage();
    }

    private void Update()
    {
        if (cookies >= GetStage().cookiesNeeded && PlayerController.Instance.gameObject.transform.position.x >= GetStage().xPlayerNeeded)
        {
            StartCoroutine("NextStage");
        }
        //Camera
        cam.transform.position = Vector3.Lerp(cam.transform.position, GetStage().camPosition, camSpeed * Time.deltaTime);
        // Lerping by a fraction each frame only approaches the target, so the camera is snapped
        // once it is within 0.01 units.
        if (Vector3.Distance(cam.transform.position, GetStage().camPosition) < 0.01f)
        {
            cam.transform.position = GetStage().camPosition;
        }
        //Lerp color sky
        cam.backgroundColor = Color.Lerp(cam.backgroundColor, GetStage().skyColor, camSpeed * Time.deltaTime);

        // The timer stops once the last stage is active, because reaching that stage calls
        // EndGame.
        if (actualStage != stages.Length - 1)
        {
            timeFloat += Time.deltaTime;
            timeText.text = GetTimeString(false);
        }
    }
    /// <summary>
    /// With rounded true, the elapsed time snaps down to a multiple of 5 seconds with a fixed ".00"
    /// (67.4 s → 67 → 65 → "01:05.00"). Otherwise it shows hundredths taken from whole milliseconds
    /// (75.256 s → 75256 ms → "01:15.25").
    /// </summary>
    public string GetTimeString(bool rounded)
    {
        int minutes, seconds;
        if (rounded)
        {
            int roundedSeconds = Mathf.RoundToInt(timeFloat);
            int snappedSeconds = roundedSeconds - (roundedSeconds % 5);

            minutes = snappedSeconds / 60;
            seconds = snappedSeconds % 60;
            return $"{minutes:00}:{seconds:00}.00";
        }

        int timeInt = (int)(timeFloat * 1000); // milisegundos totales
        minutes = timeInt / 60000;
        seconds = (timeInt % 60000) / 1000;
        int milliseconds = (timeInt % 1000) / 10;
        return $"{minutes:00}:{seconds:00}.{milliseconds:00}";
    }

    /// <summary>
    /// Formats the saved best time the same way, truncating to hundredths: 75.256 gives 1 min, 15 s
    /// and (int)7525.6 % 100 = 25, so "01:15.25".
    /// </summary>
    public string GetRecordString()
    {
        int minutes = (int)record / 60;      // minutos enteros
        int seconds = ((int)record) % 60;    // segundos enteros
        int decimals = (int)(record * 100) % 100; // los dos decimales
        return $"{minutes:00}:{seconds:00}.{decimals:00}";
    }

    /// <summary>
    /// The icon at index cookies-1 is whitened, so the count must not exceed the number of icons
    /// NextStage has created so far.
    /// </summary>
    public void GetCookie()
    {
        cookies++;
        cookiesIns[cookies - 1].color = Color.white;
    }

    void NextStage()
    {
        actualStage++;
        PlayerController.Instance.SetRespawn(GetStage().playerRespawn);

        // cookiesNeeded is a cumulative total, so only the difference from the previous stage gets
        // new icons: needs of 2 then 5 create 2 icons, then 3 more.
        int n = 0;
        if (actualStage != 0)
        { n = GetStage(-1).cookiesNeeded; }

        for (int i = n; i < GetStage().cookiesNeeded; i++)
        {
            GameObject cookieIns = Instantiate(cookiePrefab.gameObject, cookieContainer.transform);
            cookiesIns.Add(cookieIns.GetComponent<Image>());
        }

        // Gives shakes their rest point, so a shake returns the camera to the new stage position.
        ShakeManager.Instance.originalPosition = GetStage().camPosition;

        if (actualStage == stages.Length - 1)
        {
            EndGame();
        }
    }

    /// <summary>
    /// An offset of -1 reads the previous stage; actualStage + offset must stay inside stages.
    /// </summary>
    Stage GetStage(int offset = 0)
    {
        return stages[actualStage + offset];
    }

    /// <summary>
    /// Plays death feedback, then lets subscribers restore their positions; cookies and the stage
    /// index stay as they are.
    /// </summary>
    public void ResetStage()
    {
        deathAnim.SetTrigger("Death");
        AudioManager.Instance.Play("Death");
        ShakeManager.Instance.Shake(.1f, .1f);
        OnResetStage?.Invoke();
    }

    void EndGame()
    {

        // A stored 0 means no earlier record, which is LoadRecord's default, so the first finished
        // run always saves.
        if(record>timeFloat || record == 0)
        {
            SaveRecord(timeFloat);
            record = timeFloat;
        }
        videoPlayer.Play();
        gg.SetActive(true);
    }

    /// <summary>
    /// Writes {"value": seconds} through JsonUtility to record.json under persistentDataPath,
    /// overwriting any earlier file.
    /// </summary>
    public void SaveRecord(float recordValue)
    {
        string path = Application.persistentDataPath + "/record.json";
        RecordData data = new RecordData { value = recordValue };

        string json = JsonUtility.ToJson(data);
        File.WriteAllText(path, json);
    }

    /// <summary>
    /// Returns 0 when the file does not exist, which EndGame reads as having no record.
    /// </summary>
    public float LoadRecord()
    {
        string path = Application.persistentDataPath + "/record.json";
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            RecordData data = JsonUtility.FromJson<RecordData>(json);
            return data.value;
        }
        return 0f;
    }
}

/// <summary>
/// Per-stage inspector data: the thresholds to advance, where the player respawns, and the camera
/// position and sky colour to ease toward.
/// </summary>
[System.Serializable]
public class Stage
{
    /// <summary>
    /// cookiesNeeded counts from the start of the game, not per stage; xPlayerNeeded is the world x
    /// the player must reach.
    /// </summary>
    [Header("Conditions")]
    public int cookiesNeeded;
    public float xPlayerNeeded;
    public Vector2 playerRespawn;
    public Color skyColor;

    [Header("Settings")]
    public Vector3 camPosition = new Vector3(0, 0, -10);
}

/// <summary>
/// Wrapper so JsonUtility, which serializes objects rather than bare floats, can store the record.
/// </summary>
[System.Serializable]
public class RecordData
{
    public float value;
}

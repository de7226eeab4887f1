/*
 * Moves the player from horizontal input and jump keys; its static Instance lets GameManager set
 * the respawn point. Horizontal speed is smoothed while vertical velocity stays with physics.
 * Jumping needs isGrounded and a cleared hasJumped, and GroundCheck keeps both. Footstep sounds
 * follow distance travelled, and OnResetStage teleports the player to the respawn point.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance;
    [Header("Stats")]
    public float speed;
    public float moveLearping;
    public float jumpForce;
    public bool isGrounded;

    [Header("Settings")]
    public float stepLength;
    public float stepDelay;
    float stepTimer;
    Vector2 lastPosition;
    float stepDistanceCounter;

    Vector2 respawn;

    Rigidbody2D rb;
    SpriteRenderer playerGfx;

    Vector2 velocity;
    bool playedStepBefore;
    public bool hasJumped;

    private void Awake()
    {
        Instance = this;
    }

    private void OnValidate()
    {
        Instance = this;
    }

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        playerGfx = GetComponentInChildren<SpriteRenderer>();
        lastPosition = transform.position;
    }

    private void Update()
    {
        float xMove = Input.GetAxisRaw("Horizontal") * speed;
        // SmoothDamp eases only x toward input times speed over about moveLearping seconds,
        // leaving y to gravity and jumps.
        rb.velocity = new Vector2(Mathf.SmoothDamp(rb.velocity.x, xMove, ref velocity.x, moveLearping), rb.velocity.y);

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Mouse0))
        {
            if (isGrounded && !hasJumped)
            {
                AudioManager.Instance.Play("Jump");
                rb.AddForce(jumpForce * Vector2.up, ForceMode2D.Force);
                // Blocks repeat jumps until GroundCheck clears it on landing.
                hasJumped = true;
            }
        }

        // Inside ±0.1 of velocity the sprite keeps its last facing, so it doesn't flicker while
        // stopping.
        playerGfx.flipX = rb.velocity.x > 0.1f ? false : rb.velocity.x < -0.1f ? true : playerGfx.flipX;

        HandleWalkingSound();
        if (Input.GetKeyDown(KeyCode.R))
        {
            GameManager.Instance.ResetStage();
        }
    }

    public void SetRespawn(Vector2 respawnPosition)
    {
        respawn = respawnPosition;
    }

    /// <summary>
    /// Counts real distance moved, not input. With stepLength 0.5 and 0.1 units per frame, a step
    /// plays on the fifth frame if stepDelay has also passed, input is held and the player is
    /// grounded.
    /// </summary>
    void HandleWalkingSound()
    {
        float xMove = Mathf.Abs(transform.position.x - lastPosition.x);
        stepDistanceCounter += xMove;
        stepTimer += Time.deltaTime;

        if (Input.GetAxisRaw("Horizontal") != 0 && stepDistanceCounter >= stepLength && isGrounded && stepTimer >= stepDelay)
        {
            stepDistanceCounter = 0;
            stepTimer = 0;
            AudioManager.Instance.Play("Step");
        }

        lastPosition = transform.position;
    }

    private void OnEnable()
    {
        GameManager.OnResetStage += ResetStage;
    }

    private void OnDisable()
    {
        GameManager.OnResetStage -= ResetStage;
    }

    /// <summary>
    /// Assigning a Vector2 puts the player at z 0.
    /// </summary>
    void ResetStage()
    {
        transform.position = respawn;
    }
}

/*
 * A box the player pushes one unit per contact. Touching it from the left moves its target one
 * unit right, and the reverse, if a box probe on that side finds no groundLayer collider. Update
 * eases toward the target and snaps there, which allows pushes again. Every push attempt plays a
 * side particle and a sound, and OnResetStage returns the box to its start.
 */
using UnityEngine;

public class MovableObject : MonoBehaviour
{
    /// <summary>
    /// False while sliding toward a target, so a new contact can't add a second push until Update
    /// snaps the box into place.
    /// </summary>
    bool canMove = true;
    [Header("Stats")]
    public float moveSpeed;
    Vector2 targetPosition;

    [Header("Settings")]
    public Vector2 boxSize = new Vector2(0.5f, 0.1f);
    public LayerMask groundLayer;

    [Header("References")]
    public ParticleSystem leftPush;
    public ParticleSystem rightPush;

    Vector2 startPosition;

    private void Start()
    {
        startPosition = transform.position;
        targetPosition = startPosition;
    }

    private void Update()
    {
        transform.position = Vector3.Lerp(transform.position, targetPosition, moveSpeed * Time.deltaTime);
        if (Vector3.Distance(transform.position, targetPosition) < 0.01f)
        {
            transform.position = targetPosition;
            canMove = true;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.TryGetComponent(out PlayerController playerController) && canMove)
        {
            if (other.transform.position.x < transform.position.x)
            {
                // CheckWalls(0.6f) probes the right side, which is where the box would move.
                if (CheckWalls(0.6f))
                {
                    canMove = false;
                    targetPosition += Vector2.right;
                }
                leftPush.Play();
            }
            else
            {
                if (CheckWalls(-0.6f))
                {
                    canMove = false;
                    targetPosition += Vector2.left;
                }
                rightPush.Play();
            }
            AudioManager.Instance.Play("PushBox");
        }
    }

    /// <summary>
    /// A zero-distance BoxCast acts as an overlap test of a boxSize area centred side units to the
    /// right (negative means left); true means nothing on groundLayer is there.
    /// </summary>
    bool CheckWalls(float side)
    {
        Vector2 boxCenter = (Vector2)transform.position + Vector2.right * side;

        RaycastHit2D hit = Physics2D.BoxCast(
            boxCenter,
            boxSize,
            0,
            Vector2.down,
            0,
            groundLayer
        );
        return hit.collider == null;
    }

    /// <summary>
    /// Editor view of both probes: green when free, red when blocked.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector2 boxCenter = (Vector2)transform.position + Vector2.right * -0.6f;
        Gizmos.color = CheckWalls(-0.6f) ? Color.green : Color.red;
        Gizmos.DrawWireCube(boxCenter + Vector2.down * 0 / 2, boxSize);

        boxCenter = (Vector2)transform.position + Vector2.right * 0.6f;
        Gizmos.color = CheckWalls(0.6f) ? Color.green : Color.red;
        Gizmos.DrawWireCube(boxCenter + Vector2.down * 0 / 2, boxSize);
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
    /// Also restores canMove, so a reset during a slide doesn't leave the box locked.
    /// </summary>
    void ResetStage()
    {
        transform.position = startPosition;
        targetPosition = startPosition;
        canMove = true;
    }
}

/*
 * Marks the parent PlayerController as grounded, with its jump restored, while any collider
 * overlaps this trigger; Stay reasserts grounding after one of several overlapping colliders
 * exits.
 */
using UnityEngine;

public class GroundCheck : MonoBehaviour
{
    PlayerController playerController;

    private void Start()
    {
        playerController = GetComponentInParent<PlayerController>();
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        playerController.isGrounded = true;
        playerController.hasJumped = false;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        playerController.isGrounded = true;
        playerController.hasJumped = false;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        playerController.isGrounded = false;
    }
}

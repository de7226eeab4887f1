/*
 * Restarts the current stage through GameManager whenever a Player-layer collider enters or stays
 * in this trigger.
 */
using UnityEngine;

public class Killable : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            GameManager.Instance.ResetStage();
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            GameManager.Instance.ResetStage();
        }
    }
}

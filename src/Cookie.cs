/*
 * On the first player contact, this lets its particles finish instead of looping, plays the pickup
 * animation and sound, credits the game manager, then removes itself after 2.7 seconds.
 */
using UnityEngine;

public class Cookie : MonoBehaviour
{
    private bool pickedUp;

    private ParticleSystem particleSystem;
    private Animator anim;

    private void Start()
    {
        particleSystem = GetComponentInChildren<ParticleSystem>();
        anim = GetComponentInChildren<Animator>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player") && !pickedUp)
        {
            // Set first so the cookie cannot be counted twice while it lingers before destruction.
            pickedUp = true;

            ParticleSystem.MainModule psMain = particleSystem.main;
            psMain.loop = false;
            
            anim.SetTrigger("pickup");
            AudioManager.Instance.Play("PickupCookie");

            GameManager.Instance.GetCookie();

            Destroy(gameObject, 2.7f);
        }
    }
}

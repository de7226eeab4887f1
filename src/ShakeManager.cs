/*
 * Shakes its own transform with a coroutine. For the given duration, each frame sets the local
 * position to originalPosition plus a random offset of up to magnitude on x and y, then restores
 * originalPosition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ShakeManager : MonoBehaviour
{
    public static ShakeManager Instance;
    /// <summary>
    /// Rest point for shakes: this object's local position at Awake, later replaced by GameManager
    /// with each stage's camera position.
    /// </summary>
    [HideInInspector]
    public Vector3 originalPosition = Vector3.zero;

    private void Awake()
    {
        originalPosition = transform.localPosition;
        Instance = this;
    }

    private void OnValidate()
    {
        Instance = this;
    }

    public void Shake(float duration, float magnitude)
    {
        Instance.StartCoroutine(ShakeCamera(duration, magnitude));
    }

    public IEnumerator ShakeCamera(float duration, float magnitude)
    {
        float elapsed = 0.0f;

        while (elapsed < duration)
        {
            float x = (Random.Range(-1f, 1f) * magnitude) + originalPosition.x;
            float y = (Random.Range(-1f, 1f) * magnitude) + originalPosition.y;

            transform.localPosition = new Vector3(x, y, originalPosition.z);

            elapsed += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = originalPosition;
    }
}

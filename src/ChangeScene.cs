/*
 * Loads whichever scene sits at the given build-settings index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeScene : MonoBehaviour
{
    public void ChangeSceneByIndex(int index)
    {
        SceneManager.LoadScene(index);
    }
}

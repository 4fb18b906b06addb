/*
 * Loads the scene at build index 2 when OpenEditor is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class JumpToEditor : MonoBehaviour
{
    public void OpenEditor()
    {
        SceneManager.LoadScene(2);
    }
}

/*
 * Writes the current chapter and level, shown 1-based, into a UI text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorShowLevelText : MonoBehaviour
{
    public Text text;

    void Start()
    {

    }
    void Update()
    {
        text.text = "Chapter:" + (GameManager.Instance.currentChapter + 1) + "   " + "Level:" + (GameManager.Instance.currentLevel + 1);
    }
}

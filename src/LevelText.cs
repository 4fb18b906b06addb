/*
 * Shows GameManager's current level number in the attached Text, at Start and on demand.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelText : MonoBehaviour
{
    private void Start()
    {
        SetLevelText();
    }

    public void SetLevelText()
    {
        transform.GetComponent<Text>().text = GameManager.Instance.currentLevelNo;
    }
}

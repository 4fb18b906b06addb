using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level clock's stars: on a win, the stars still left on the clock fly to the star row of the
/// win window, and the stars earned are saved under the level's id for the level select.
/// </summary>
public class ClockDisplay : MonoBehaviour
{
    public void AnimateToStar(Transform from, Transform starNode, Transform[] nodePos)
    {
        // Each third of the time limit that has passed takes one star.
        int stars = Mathf.Max(0, 3 - TimeCounter.getStarNum());
        PlayerPrefs.SetInt(GameManager.Instance.currentLevelId, stars);

        starNode.gameObject.SetActive(true);
        for (int i = 0; i < starNode.childCount && i < nodePos.Length; i++)
        {
            Transform star = starNode.GetChild(i);
            Image image = star.GetComponent<Image>();
            if (i < stars)
            {
                image.color = Color.white;
                star.position = from.position;
                star.DOMove(nodePos[i].position, 0.5f).SetDelay(i * 0.3f);
            }
            else
            {
                // A star lost to time stays dark in its place.
                image.color = Color.black;
                star.position = nodePos[i].position;
            }
        }
    }
}

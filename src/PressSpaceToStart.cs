using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
public class PressSpaceToStart : MonoBehaviour {
    public Image imgMask;
    public int levelLoaded;

	void Start () {
	}
	void Update () {
        // A left click starts the fade; further clicks during it start no other.
        if (Input.GetMouseButtonDown(0) && !DOTween.IsTweening(imgMask)) {
            imgMask.DOFade(1, 1).OnComplete(OnCompleteFadeIn);
        }
    }

    private void OnCompleteFadeIn() {
        // levelLoaded is a build index set in the Inspector.
        SceneManager.LoadScene(levelLoaded);
    }
}

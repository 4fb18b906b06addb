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
        // Any left click starts the fade, and each further click starts another fade tween.
        if (Input.GetMouseButtonDown(0)) {
            imgMask.DOFade(1, 1).OnComplete(OnCompleteFadeIn);
        }
    }

    private void OnCompleteFadeIn() {
        // levelLoaded is a build index set in the Inspector.
        SceneManager.LoadScene(levelLoaded);
    }
}

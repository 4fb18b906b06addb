/*
 * Mirrors ShovelManager's dig progress on the slot's Loading image. ShovelManager's static begin,
 * pause, resume and end events lock and unlock the slot's action around a dig.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShovelDisplay : MonoBehaviour
{
    Image loadingImg;
    ActionSlotController actionSlotController;
    bool isPaused = false;
    private void Awake()
    {
        loadingImg = transform.Find("Loading").GetComponent<Image>();
        ShovelManager.BeginningShovel += ShowLoadingImg;
        ShovelManager.EndingShovel += StopLoadingImg;
        // A paused dig keeps its fill and the action stays locked until it resumes or ends.
        ShovelManager.PausingShovel += PauseLoadingImg;
        ShovelManager.ResumingShovel += ResumeLoadingImg;

        actionSlotController = GetComponent<ActionSlotController>();
    }

    private void OnDestroy()
    {
        ShovelManager.PausingShovel -= PauseLoadingImg;
        ShovelManager.BeginningShovel -= ShowLoadingImg;
        ShovelManager.EndingShovel -= StopLoadingImg;
        ShovelManager.ResumingShovel -= ResumeLoadingImg;
    }

    void Update()
    {
        if (isPaused) return;
        // Polls progress every frame instead of per event; while paused the last fill is kept.
        loadingImg.fillAmount = ShovelManager.Instance.CurrentProgress;
    }

    void ShowLoadingImg()
    {
        // The fill is full for the first frame, after which Update follows CurrentProgress; the
        // action stays blocked until EndingShovel.
        actionSlotController.Unselect();
        loadingImg.fillAmount = 1f;
        actionSlotController.ActionDisabled = true;
    }

    void StopLoadingImg()
    {
        Debug.Log("cancel shovel:"+transform.parent.parent.name);
        // Clears the bar and releases the action.
        loadingImg.fillAmount = 0f;
        actionSlotController.ActionDisabled = false;
        // A dig stopped while paused leaves the pause with it.
        isPaused = false;
    }

    void PauseLoadingImg()
    {
        isPaused = true;
    }

    void ResumeLoadingImg()
    {
        isPaused = false;
    }

}

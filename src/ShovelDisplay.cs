using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the shovel cooldown as a radial fill and locks the action slot while it runs.
/// </summary>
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
        // Pausing is bound to StopLoadingImg, which clears the fill and re-enables the action.
        ShovelManager.PausingShovel += StopLoadingImg;
        ShovelManager.ResumingShovel += ResumeLoadingImg;

        actionSlotController = GetComponent<ActionSlotController>();
    }

    private void OnDestroy()
    {
        ShovelManager.PausingShovel -= StopLoadingImg;
        ShovelManager.BeginningShovel -= ShowLoadingImg;
        ShovelManager.EndingShovel -= StopLoadingImg;
        ShovelManager.ResumingShovel -= ResumeLoadingImg;
    }

    void Update()
    {
        // While paused the fill is not refreshed from ShovelManager.
        if (isPaused) return;
        loadingImg.fillAmount = ShovelManager.Instance.CurrentProgress;
    }

    void ShowLoadingImg()
    {
        // Drops the current selection before disabling so no selected action remains usable.
        actionSlotController.Unselect();
        loadingImg.fillAmount = 1f;
        actionSlotController.ActionDisabled = true;
    }

    void StopLoadingImg()
    {
        Debug.Log("cancel shovel:"+transform.parent.parent.name);
        loadingImg.fillAmount = 0f;
        actionSlotController.ActionDisabled = false;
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

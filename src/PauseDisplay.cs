/*
 * Drives the pause overlay and the pause button from PauseHandler's events. Pausing fades in a
 * white mask and shows a play icon, and resuming fades the mask out and hides the music panel. A
 * click while running pauses the game through PauseHandler and swaps the button's listener to
 * resume; the background then resumes as well. The static isPausePanelShowed tells a pause started
 * by this button apart from one started elsewhere.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PauseDisplay : MonoBehaviour
{
    private Image imgWhiteMask;
    private Button btnPause;
    private GameObject imgPlay;

    private Button bgPause;
    private GameObject go_musicPanel;

    /// <summary>
    /// Static, so its value survives disabling and is read in OnEnable to rebuild the right state.
    /// </summary>
    private static bool isPausePanelShowed;

    void Awake()
    {
        isPausePanelShowed = false;
        PauseHandler.PausingGame += DisplayPause;
        PauseHandler.ResumingGame += DisplayResume;

        bgPause = transform.Find("Background").GetComponent<Button>();
        imgWhiteMask = transform.Find("Background").GetComponent<Image>();
        go_musicPanel = transform.Find("MUISCANDSOUND").gameObject;

        btnPause = transform.Find("BtnPause").GetComponent<Button>();
        imgPlay = btnPause.transform.Find("ImgPlay").gameObject;

        // Starts from the running look whatever the state; OnEnable then corrects it if the game
        // is already paused.
        DisplayResume();
    }

    void OnEnable()
    {
        if (PauseHandler.IsGamePause)
        {
            DisplayPause();
            if (isPausePanelShowed)
            {
                go_musicPanel.SetActive(true);
                btnPause.interactable = true;
                btnPause.onClick.AddListener(OnResumeButtonClick);
            }
            else
            {
                go_musicPanel.SetActive(false);
                btnPause.interactable = false;
                // Once the other pause ends the button pauses again.
                btnPause.onClick.AddListener(OnPauseButtonClick);
            }
        }
        else //if not pause, show pause button
        {
            DisplayResume();
            btnPause.onClick.AddListener(OnPauseButtonClick);
        }
    }

    void OnDisable()
    {
        // Clearing every listener here keeps OnEnable from stacking a second copy each time the
        // object is re-enabled.
        btnPause.onClick.RemoveAllListeners();
    }

    private void OnDestroy()
    {
        PauseHandler.PausingGame -= DisplayPause;
        PauseHandler.ResumingGame -= DisplayResume;
    }

    private void DisplayPause()
    {
        // The button stays clickable only when this panel caused the pause, so a pause from
        // elsewhere can't be resumed here.
        btnPause.interactable = isPausePanelShowed;
        btnPause.GetComponentInChildren<Text>().text = "";
        imgWhiteMask.DOFade(0.7f, 0.5f);
        imgWhiteMask.raycastTarget = true;
        imgPlay.SetActive(true);
    }

    private void DisplayResume()
    {
        btnPause.interactable = true;
        btnPause.GetComponentInChildren<Text>().text = "| |";
        imgWhiteMask.DOFade(0f, 0.5f);
        imgWhiteMask.raycastTarget = false;
        imgPlay.SetActive(false);
        if (go_musicPanel.activeInHierarchy)
        {
            go_musicPanel.SetActive(false);
        }
    }

    private void OnPauseButtonClick()
    {
        // Set before GamePause, so DisplayPause, run by the PausingGame event, leaves the button
        // interactable.
        isPausePanelShowed = true;

        //Here is the code for pausing game;
        PauseHandler.GamePause();

        go_musicPanel.SetActive(true);

        btnPause.onClick.RemoveListener(OnPauseButtonClick);
        btnPause.onClick.AddListener(OnResumeButtonClick);

        bgPause.onClick.AddListener(OnResumeButtonClick);
        bgPause.interactable = true;

        Debug.Log("Pause");
    }

    private void OnResumeButtonClick()
    {
        // Cleared before GameResume; the ResumingGame handler then hides the music panel.
        isPausePanelShowed = false;
        //Here is the code for resuming game;
        PauseHandler.GameResume();
        btnPause.onClick.RemoveListener(OnResumeButtonClick);
        btnPause.onClick.AddListener(OnPauseButtonClick);

        bgPause.onClick.RemoveListener(OnResumeButtonClick);
        bgPause.interactable = false;
        Debug.Log("Resume");
    }
}

/*
 * Mirrors a bottom-anchored mobile UI between left-handed and right-handed layouts and remembers
 * the choice in PlayerPrefs. Start reads the saved side, subscribes to both toggles and lays out
 * once. Each toggle handler saves the side and calls Display, which re-anchors the action panel,
 * accelerate control and seed content to the chosen bottom corners and then syncs both toggles.
 * Listeners are removed on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class RightHandLeftHandHelper : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key holding 1 for left hand and 0 for right; when the key is absent Start falls
    /// back to right hand.
    /// </summary>
    private const string SAVE_HAND_TYPE = "isLeftHand";

    [SerializeField]
    private Toggle leftHandToggle;
    [SerializeField]
    private Toggle rightHandToggle;
    [SerializeField]
    private RectTransform rtActionPlanel;
    [SerializeField]
    private RectTransform rtSeedContent;
    [SerializeField]
    private RectTransform rtAccelerate;
    /// <summary>
    /// Picks the portrait layout, which needs a VerticalLayoutGroup on the action panel, or the
    /// landscape one, which needs a HorizontalLayoutGroup; Display fails if the matching component
    /// is missing.
    /// </summary>
    [SerializeField]
    private bool isPortrait = true;

    private void Start()
    {
        var leftHand = false;
        if (PlayerPrefs.HasKey(SAVE_HAND_TYPE))
        {
            leftHand = (PlayerPrefs.GetInt(SAVE_HAND_TYPE) == 1);
        }
        // Listeners are attached before the first Display, so Display's own toggle updates pass
        // through the handlers and write the saved value.
        leftHandToggle.onValueChanged.AddListener(LeftHandValueChanged);
        rightHandToggle.onValueChanged.AddListener(RightHandValueChanged);
        Display(leftHand);
    }

    private void OnDestroy()
    {
        leftHandToggle.onValueChanged.RemoveAllListeners();
        rightHandToggle.onValueChanged.RemoveAllListeners();
    }

    /// <summary>
    /// Turning the left toggle off means right hand, so the stored value always follows this
    /// toggle's state.
    /// </summary>
    private void LeftHandValueChanged(bool isLeftHand)
    {
        int val = isLeftHand ? 1 : 0;
        PlayerPrefs.SetInt(SAVE_HAND_TYPE, val);
        Display(isLeftHand);
    }

    /// <summary>
    /// Inverse of the left handler: on stores 0 and lays out for right hand, off stores 1 and lays
    /// out for left.
    /// </summary>
    private void RightHandValueChanged(bool isRightHand)
    {
        int val = isRightHand ? 0 : 1;
        PlayerPrefs.SetInt(SAVE_HAND_TYPE, val);
        Display(!isRightHand);
    }

    /// <summary>
    /// The action panel and seed content go to the bottom corner on the hand's side, the accelerate
    /// control to the opposite bottom corner. Only x of the action panel and seed content positions
    /// is rewritten; their y is kept.
    /// </summary>
    private void Display(bool isLeftHand)
    {
        // Working copy whose x is set in the branches below and written back once after them.
        var apActionPlanel = rtActionPlanel.anchoredPosition;
        apActionPlanel.x = 0;
        if (isPortrait)
        {
            if (isLeftHand)
            {
                rtActionPlanel.anchorMax = new Vector2(0, 0);
                rtActionPlanel.anchorMin = new Vector2(0, 0);
                rtActionPlanel.pivot = new Vector2(0, 0.5f);
                var vlg = rtActionPlanel.GetComponent<VerticalLayoutGroup>();
                vlg.childAlignment = TextAnchor.LowerLeft;

                rtAccelerate.anchorMax = new Vector2(1, 0);
                rtAccelerate.anchorMin = new Vector2(1, 0);
                rtAccelerate.anchoredPosition = new Vector2(-100f, 258f);

                rtSeedContent.anchorMax = new Vector2(0, 0);
                rtSeedContent.anchorMin = new Vector2(0, 0);
                rtSeedContent.pivot = new Vector2(0, 0);

                var glg = rtSeedContent.GetComponent<GridLayoutGroup>();
                glg.startCorner = GridLayoutGroup.Corner.UpperLeft;

                // Inset from the left edge; the right-hand branch uses -35 and landscape uses 300
                // or -300.
                apActionPlanel.x = 35;
            }
            else
            {
                rtActionPlanel.anchorMax = new Vector2(1, 0);
                rtActionPlanel.anchorMin = new Vector2(1, 0);
                rtActionPlanel.pivot = new Vector2(1, 0.5f);
                var vlg = rtActionPlanel.GetComponent<VerticalLayoutGroup>();
                vlg.childAlignment = TextAnchor.LowerRight;

                rtAccelerate.anchorMax = new Vector2(0, 0);
                rtAccelerate.anchorMin = new Vector2(0, 0);
                rtAccelerate.anchoredPosition = new Vector2(100f, 258f);

                rtSeedContent.anchorMax = new Vector2(1, 0);
                rtSeedContent.anchorMin = new Vector2(1, 0);
                rtSeedContent.pivot = new Vector2(1, 0);

                var glg = rtSeedContent.GetComponent<GridLayoutGroup>();
                glg.startCorner = GridLayoutGroup.Corner.UpperRight;
                apActionPlanel.x = -35;
            }
        }
        else
        {
            // Landscape uses the same anchors but aligns a HorizontalLayoutGroup and leaves the
            // seed grid's start corner as it was.
            if (isLeftHand)
            {
                rtActionPlanel.anchorMax = new Vector2(0, 0);
                rtActionPlanel.anchorMin = new Vector2(0, 0);
                rtActionPlanel.pivot = new Vector2(0, 0.5f);
                apActionPlanel.x = 300;
                var hlg = rtActionPlanel.GetComponent<HorizontalLayoutGroup>();
                hlg.childAlignment = TextAnchor.LowerLeft;

                rtAccelerate.anchorMax = new Vector2(1, 0);
                rtAccelerate.anchorMin = new Vector2(1, 0);
                rtAccelerate.anchoredPosition = new Vector2(-100f, 258f);

                rtSeedContent.anchorMax = new Vector2(0, 0);
                rtSeedContent.anchorMin = new Vector2(0, 0);
                rtSeedContent.pivot = new Vector2(0, 0);
            }
            else
            {
                rtActionPlanel.anchorMax = new Vector2(1, 0);
                rtActionPlanel.anchorMin = new Vector2(1, 0);
                rtActionPlanel.pivot = new Vector2(1, 0.5f);
                rtAccelerate.anchorMax = new Vector2(0, 0);
                rtAccelerate.anchorMin = new Vector2(0, 0);
                rtAccelerate.anchoredPosition = new Vector2(100f, 258f);
                apActionPlanel.x = -300;
                var hlg = rtActionPlanel.GetComponent<HorizontalLayoutGroup>();
                hlg.childAlignment = TextAnchor.LowerRight;

                rtSeedContent.anchorMax = new Vector2(1, 0);
                rtSeedContent.anchorMin = new Vector2(1, 0);
                rtSeedContent.pivot = new Vector2(1, 0);
            }
        }

        rtActionPlanel.anchoredPosition = apActionPlanel;

        var apSeedContent = rtSeedContent.anchoredPosition;
        apSeedContent.x = 0;
        rtSeedContent.anchoredPosition = apSeedContent;

        // Setting isOn raises onValueChanged when the value changes, so the handlers call back
        // into Display with the same side; that second pass changes nothing and stops there.
        leftHandToggle.isOn = isLeftHand;
        rightHandToggle.isOn = !isLeftHand;
    }

    void Update()
    {
    }
}

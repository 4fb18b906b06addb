/*
 * Maps a tutorial target, given as an element type and a string key, to the Transform to
 * highlight. Panel types take a panel from the portrait or landscape array, chosen by the screen's
 * current shape, and ask its controller for the keyed child. Map types resolve through MapManager
 * instead. Start hands this finder to the TutorialController on the object named TutorialManager.
 */
using UnityEngine;

public class UIElementsFinder : MonoBehaviour
{
    public Transform[] PortraitUITransforms;
    public Transform[] LandscapeUITransforms;

    public CanvasHandler canvasHandler;

    void Start()
    {
        GameObject.Find("TutorialManager").GetComponent<TutorialController>().InitTutorial(this);

    }

    void Update()
    {

    }
    public Transform GetUISlot(UIElementsType type, string key = "")
    {
        Transform uiPanel = Screen.width > Screen.height? GetLandScapeUITransform(type):GetPortraitUITransform(type);
        // A key holding the tutorial wait marker loses that many leading characters, so the rest
        // names the target.
        if (key.Contains(TutorialController.waitKey))
        {
           Debug.Log("key identifiered, split from wait" + key);
            key =key.Substring(TutorialController.waitKey.Length);
        }
        switch (type)
        {
            case UIElementsType.SeedPanel:
            Debug.Log(uiPanel.GetComponent<SidePanelController>().GetSlotTransform(key));
                return uiPanel.GetComponent<SidePanelController>().GetSlotTransform(key);
            case UIElementsType.TaskPanel:
                return uiPanel.GetComponent<TaskPanelController>().GetClientNode(key);
            case UIElementsType.MaskImage:
                return uiPanel;
            case UIElementsType.ActionPanel:
                return uiPanel.GetComponent<ActionPanelController>().GetActionSlot(key);
            // Map, TileType and ItemStage are negative, so uiPanel is null for them and only the
            // key matters.
            case UIElementsType.Map:
                return MapManager.GetTileTransform(key);
            case UIElementsType.HandImage:
                return uiPanel;
            case UIElementsType.TileType:
                return ParseActionKey(key);
            case UIElementsType.ItemStage:
                return ParseActionKey(key);
            case UIElementsType.AccelerateBar:
                return uiPanel;

        }
       Debug.Log("Find Nothing");
        return null;
    }
    private Transform ParseActionKey(string key)
    {
        // The key must split into exactly two parts on ':'; only the first picks the tile.
        string[] result = MapManager.DivideStr(key, ':');
        if (result.Length == 2)
        {
            return MapManager.GetTileTransform(result[0]);
        }

       Debug.Log("failed to parse action key: " + key + " bc out substr length is " + result.Length);
        return null;
    }
    public Transform GetPortraitUITransform(UIElementsType type)
    {
        int index = (int)type;
        // Negative enum values and indices past the array's end give null.
        if (index < 0 || index >= PortraitUITransforms.Length)
        {
            return null;
        }
        return PortraitUITransforms[index];
    }
    public Transform GetLandScapeUITransform(UIElementsType type)
    {
        int index = (int)type;
        if (index < 0 || index >= LandscapeUITransforms.Length)
        {
            return null;
        }
        return LandscapeUITransforms[index];
    }
}

/*
 * Builds the order panel from the level's client list, showing at most three orders at once and
 * revealing hidden ones as shown orders are removed. Start loads the clients and spawns one slot
 * per client, keeping the slot transforms by index so the tutorial can find them with a numeric
 * key. UpdateCurrentClients destroys a finished slot; shortly after, UpdateDisplay shows the next
 * hidden slot or, once none remain and all orders are gone, asks GameManager for the win.
 */
using UnityEngine;

public class TaskPanelController : MonoBehaviour
{
    private const int maxNumOfShowing = 3;
    /// <summary>
    /// Static, so the client list and showNext are shared by every instance of this panel.
    /// </summary>
    private static ClientData[] allClients;

    private static int showNext;//指向下一个应该显示的客人

    private Transform buyerDisplayNode; // 买家展示框
    private GameObject preClientSlot; // 预制的客户物体

    [SerializeField]
    private PopUpWindows popUp;

    [SerializeField]
    private Transform[] clientsTransforms;//用来存储所有的TaskSlot

    [SerializeField]
    private int numTask;//剩余的Task数量

    public const float singleDemandHeight = 50f;//SingleDemad的高度
    public float clientPanelWidth = 150f;//头像宽度

    public Transform GetClientNode(string key)
    {
        int index;
        // The key is a decimal slot index; keys that are not numbers or out of range give null.
        if (!int.TryParse(key, out index))
        {
            Debug.Log("fail to parse client node index from " + key);
            return null;
        }
        if(clientsTransforms!=null && index>=0 && index < clientsTransforms.Length)
        {
            return clientsTransforms[index];
        }
        else
        {
           Debug.Log("invaild client index:" + index);
        }
        return null;

    }

    private void Awake()
    {
        preClientSlot = Resources.Load("UI/ClientSlotController") as GameObject;
        buyerDisplayNode = transform.Find("BuyerDisplayNode");
    }

    void Start()
    {
        loadLevelClients();
    }

    public void loadLevelClients()
    {
        allClients = LevelDataBase.getClientDatas();
        initClientPanel();
    }

    /// <summary>
    /// 根据关卡数据初始化订单面板
    /// </summary>
    private void initClientPanel()
    {
        if (allClients == null)
        {
            return;
        }
        numTask = allClients.Length;
        
        //初始化要确认显示几个
        showNext = Mathf.Min(maxNumOfShowing, numTask);
        clientsTransforms = new Transform[numTask];
        // The 2.5 s entry animation is split among the clients, e.g. 5 clients get 0.5 s each.
        float oneClientDuration = 2.5f / numTask;
        Debug.Log("client duration:" + oneClientDuration);
        for (int i = 0; i < numTask; i++)
        {
            SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_task_scroll_up);
            GameObject clientObj = GameObject.Instantiate(preClientSlot, buyerDisplayNode);
            ClientSlotController clientSlot = clientObj.GetComponent<ClientSlotController>();
            clientSlot.initClientSlot(i, allClients[i], this, oneClientDuration);

            // Slots past the first three exist from the start but stay hidden until UpdateDisplay
            // reveals them.
            if (i >= maxNumOfShowing)
            {
                clientObj.SetActive(false);
            }

            clientsTransforms[i] = clientSlot.transform;
        }
    }

    public void UpdateCurrentClients(int index)
    {
        Debug.Log("destroy client:" + index + (clientsTransforms[index] != null).ToString());
        if (clientsTransforms[index] != null)
        {
           Debug.Log("destroy client:" + index + clientsTransforms[index].name);
            Destroy(clientsTransforms[index].gameObject);
            // Counted only while the slot still existed, so a repeated call for one index lowers
            // the count once.
            numTask -= 1;
        }
        clientsTransforms[index] = null;

        Invoke("UpdateDisplay", 0.3f);
    }

    private void UpdateDisplay()
    {
        // 找到将显示的下个订单,激活
        while (allClients.Length > showNext)
        {
            if(clientsTransforms[showNext] != null) {
                Debug.Log("show next client:" + showNext);
                clientsTransforms[showNext].gameObject.SetActive(true);
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_task_scroll_up);
                showNext += 1;
                return;
            }
            showNext += 1;
        }

        Debug.Log("unfinished client:" + numTask);
        if (numTask < 1 && !PauseHandler.IsGamePause)
        {
            Debug.Log("update win");
            Invoke("UpdateWin", 0.5f);
            return;
        }
    }

    private void UpdateWin()
    {
        GameManager.Instance.UpdateWin();
    }
}

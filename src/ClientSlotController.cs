/*
 * Builds and runs one client card in the task panel: a random name and profile picture, one demand
 * row per order, and an intro animation queued into one DOTween sequence that starts after a delay
 * staggered by the card's index. UpdateStatus counts met rows. When that count equals the row
 * count, the card lights up and offers delivery, automatically after one second in chapter 0 or
 * otherwise through the deliver button. Delivery raises OnDeliveredToClient and calls
 * ReceiveProducts on each row. Once OnReceive has been called once per row,
 * TaskPanelController.UpdateCurrentClients gets the card's index. initClientSlot must run first,
 * since it creates the rows.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

/// <summary>
/// Shape for JsonUtility: the namelist text asset is parsed into this class's nameList array.
/// </summary>
public class NameList
{
    public string[] nameList;
}

public class ClientSlotController : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    TaskPanelController taskPanelController;
    [SerializeField]
    int index;
    string clientName;
    ClientData client;
    float timeLimit;
    /// <summary>
    /// Count of met demand rows. Equal to the row count means ready to deliver, and after delivery
    /// it is raised one past that.
    /// </summary>
    int iAchievedSlot;
    /// <summary>
    /// Count of OnReceive calls. Reaching the row count reports this client to the task panel.
    /// </summary>
    int iReceived;

    [SerializeField]
    GameObject preDemandSlot;
    [SerializeField]
    Text textName;
    [SerializeField]
    Image imgProfile;
    [SerializeField]
    Image imgBg;
    [SerializeField]
    Image imgLargeBg;
    [SerializeField]
    Button btnDeliver;

    /// <summary>
    /// Shared by all cards and reloaded in every card's Awake.
    /// </summary>
    static Sprite[] profiles;
    static string[] names;

    [SerializeField]
    SingleDemandSlotController[] singleDemandSlots;
    public Color finishTextColor = Color.green;
    public Color finishPanelColor = Color.green;

    /// <summary>
    /// One sequence per card collects the intro tweens and later the ready loops. It is created
    /// paused, so nothing plays until initClientSlot has queued everything.
    /// </summary>
    Sequence aniSequence;

    public static float AniDurationPerClient;

    public delegate void DeliverToClient(int clientIndex);
    public delegate void DeliveredToClient(int clientIndex);
    public static event DeliverToClient OnReadyToDeliverToClient;
    public static event DeliveredToClient OnDeliveredToClient;

    void Awake()
    {
        profiles = Resources.LoadAll<Sprite>("Sprites/Profiles");
        names = getNameList().nameList;

        aniSequence = DOTween.Sequence();
        aniSequence.Pause();
    }

    void OnDestroy()
    {
        // Killing the sequence stops its tweens from acting on this card's UI after the card is
        // destroyed.
        aniSequence.Kill();
    }

    void Update()
    {

    }

    public static NameList getNameList()
    {
        // Loads Data/Text/namelist from Resources on each call and parses it with JsonUtility.
        return JsonUtility.FromJson<NameList>((Resources.Load("Data/Text/namelist") as TextAsset).text);
    }

    public void initClientSlot(int _index, ClientData _client, TaskPanelController _taskPanelController, float clientDuration)
    {
        this.taskPanelController = _taskPanelController;
        client = _client;
        index = _index;
        iAchievedSlot = 0;
        int demandNum = client.orders.Length;
        singleDemandSlots = new SingleDemandSlotController[demandNum];

        textName.text = GetRandomName();
        // Random.Range with int arguments excludes the upper bound, so the count itself is passed
        // to let the last profile be chosen. GetRandomName has the same rule for names.
        int profileIndex = UnityEngine.Random.Range(0, profiles.Length);
        imgProfile.sprite = profiles[profileIndex];

        float clientWidth = taskPanelController.clientPanelWidth;
        float demandSlotHeight = TaskPanelController.singleDemandHeight;
        // The card is 80 units taller than its rows. For example, with a row height of 60 and 3
        // orders it is 3 * 60 + 80 = 260 tall.
        this.GetComponent<RectTransform>().sizeDelta = new Vector2(clientWidth, demandSlotHeight * demandNum + 80);
        // The large background starts with zero height and grows to the row height plus 50 during
        // the intro.
        imgLargeBg.GetComponent<RectTransform>().sizeDelta = new Vector2(clientWidth, 0);
        imgBg.GetComponent<RectTransform>().sizeDelta = new Vector2(clientWidth, demandSlotHeight * demandNum);
        btnDeliver.gameObject.SetActive(false);

        // The card's time is split into 3 + demandNum steps; three are queued here and the step
        // length is handed to the rows. For example, clientDuration 1.2 with 3 orders gives 0.2
        // per step.
        float duration = clientDuration / (3 + demandNum);

        // Cards start one after another: card 2 with a clientDuration of 1.2 waits 2.4 seconds.
        aniSequence.SetDelay(_index * clientDuration);
        if (imgProfile.rectTransform != null)
        {
            // From() makes the profile grow from scale 0 to its set scale.
            aniSequence.Append(imgProfile.rectTransform.DOScale(0, duration).From());
            aniSequence.Join(imgProfile.rectTransform.DOShakeRotation(duration, 90, 10, 90, true));
            aniSequence.Append(imgProfile.rectTransform.DOShakeRotation(duration, 90, 10, 90, true));
        }

        if (imgLargeBg.rectTransform != null)
        {
            aniSequence.Join(imgLargeBg.rectTransform.DOSizeDelta(new Vector2(clientWidth, demandSlotHeight * demandNum + 50), duration));
        }

        if (textName != null)
        {
            // DOText with From() types the chosen name out from an empty string.
            aniSequence.Append(textName.DOText("", duration).From());
        }
        InitSingleDemandSlot(aniSequence, duration);
        aniSequence.Play();

    }

    void InitSingleDemandSlot(Sequence sequence, float duration)
    {
        for (int i = 0; i < singleDemandSlots.Length; i++)
        {
            GameObject newSingleDemand = Instantiate(preDemandSlot, imgBg.transform);
            singleDemandSlots[i] = newSingleDemand.GetComponent<SingleDemandSlotController>();
            singleDemandSlots[i].initDemandSlot(i, client.orders[i].name, client.orders[i].num, this, taskPanelController.clientPanelWidth, TaskPanelController.singleDemandHeight, sequence, duration);
        }
    }

    string GetRandomName()
    {
        return names[Random.Range(0, names.Length)];
    }

    Sprite GetRandomProfile()
    {
        int pick = Random.Range(0, profiles.Length);
        return profiles[pick];
    }

    public void UpdateStatus(bool isAchieved)
    {
        if (isAchieved)
        {
            iAchievedSlot++;
        }
        else
        {
            iAchievedSlot--;
        }
        UpdateDisplay();
    }

    void UpdateDisplay()
    {
        Transform btnCheck = btnDeliver.transform;
        Transform imgBuyer = imgProfile.transform;
        // There are three cases: equal means ready; below means not ready, so the ready look is
        // undone; above only happens after delivery and changes nothing.
        if (iAchievedSlot == singleDemandSlots.Length)
        {

            SoundManager.Instance.PlayRandomSoundFromArray(SoundManager.Instance.ac_buyer_ready_clips);

            // The button's active state keeps the looping pulse and spin from being queued again
            // on later ready updates.
            if (!btnDeliver.gameObject.activeInHierarchy)
            {
                btnDeliver.gameObject.SetActive(true);
                // Infinite loops pulse the button between scale 1 and 1.5 and turn the profile a
                // full circle every 3 seconds.
                aniSequence.Append(btnCheck.DOScale(1.5f, 1).SetLoops(-1, LoopType.Yoyo));
                aniSequence.Join(imgBuyer.DOLocalRotate(new Vector3(0, 0, 359), 3, RotateMode.Fast).SetLoops(-1, LoopType.Incremental));
            }

            imgLargeBg.color = finishPanelColor;

            // In chapter 0, delivery happens by itself after one second; later chapters wait for a
            // click on the deliver button.
            if (GameManager.Instance.currentChapter == 0)
            {
                Invoke("SendDeliverMessage", 1f);
            }
            else
            {
                btnDeliver.interactable = true;
                btnDeliver.onClick.AddListener(SendDeliverMessage);
            }

            if (OnReadyToDeliverToClient != null)
            {
                Debug.Log("send out message that client " + index + " is ready to be delivered to ");
                OnReadyToDeliverToClient(index);
            }

        }
        else if (iAchievedSlot < singleDemandSlots.Length)
        {
            imgLargeBg.color = new Color(0, 0, 0, 0.5f);
            btnDeliver.interactable = false;
            btnDeliver.onClick.RemoveListener(SendDeliverMessage);

            // Killing these tweens stops the pulse and spin when a card loses a met row.
            if (DOTween.IsTweening(btnCheck))
            {
                btnCheck.DOKill();
            }
            Debug.Log("stop tweening ready to deliver");

            if (DOTween.IsTweening(imgBuyer))
            {
                imgBuyer.DOKill();
            }
            Debug.Log("stop tweening ready to deliver");
        }
    }

    /// <summary>
    /// A click anywhere on the card also tries to deliver; SendDeliverMessage ignores it unless
    /// every row is met.
    /// </summary>
    public void OnPointerClick(PointerEventData pointerEventData)
    {
        SendDeliverMessage();
    }

    void SendDeliverMessage()
    {
        // Only a complete card is delivered; the counter is raised past the slot count after
        // delivery, so it is delivered once.
        if (iAchievedSlot == singleDemandSlots.Length)
        {
            if (OnDeliveredToClient != null)
            {
                Debug.Log("send out deliver:" + index);
                OnDeliveredToClient(index);
            }

            foreach (SingleDemandSlotController sd in singleDemandSlots)
            {
                sd.ReceiveProducts();
            }
            iAchievedSlot++;
            SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_buyer_complete);

        }
    }

    public void OnReceive()
    {
        // After delivery each row's receipt is counted. When all rows have received, the panel is
        // told which client index is done.
        iReceived++;
        Debug.Log("client" + index + " received " + iReceived);
        if (iReceived == singleDemandSlots.Length)
        {
            taskPanelController.UpdateCurrentClients(index);
        }
    }
}

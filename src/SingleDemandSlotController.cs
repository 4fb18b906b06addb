/*
 * Shows one item a client asks for, with its icon and a held / needed count, and tells its client
 * slot whenever the held amount crosses the needed amount. initDemandSlot must run first: it
 * registers the demand with GameManager, fills the display and appends the entry animation to a
 * shared sequence. The count follows GameManager.OnUpdateItemNum from Awake on. ReceiveProducts
 * stops that, hands the items over, then waits for SideSlotController.OnFlyToAnimationFinished at
 * this slot's position before telling the client the delivery landed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SingleDemandSlotController : MonoBehaviour
    {
        private string itemName;

        private int itemNum;

        /// <summary>
        /// Holds the state last reported to clientSlot, so only crossings of the threshold are
        /// reported, not every count change.
        /// </summary>
        private bool isAchieved = false;

        [SerializeField]
        private Image imgIcon;//图标

        [SerializeField]
        private Text textNum;//数量

        private ClientSlotController clientSlot;
        private void Awake()
        {
            GameManager.OnUpdateItemNum += CheckAchieved;
        }

        private void OnDestroy()
        {
            GameManager.OnUpdateItemNum -= CheckAchieved;
            // Also detached here in case the slot is destroyed while a delivery animation is still
            // pending.
            SideSlotController.OnFlyToAnimationFinished -= OnReceiveAnimationFinished;
        }

        /// <summary>
        /// item数量变化时，该方法被触发，传入Item的名称和当前数量
        /// </summary>
        /// <param name="achieveItemName"></param>
        /// <param name="currentNum"></param>
        private void CheckAchieved(string achieveItemName,int currentNum)
        {
            // Other items' events are ignored; the text refreshes on each matching change, but the
            // client hears only of flips, e.g. needing 3, counts 2, 3, 4 report once, at 3.
            if(itemName==achieveItemName)
            {
                textNum.text = currentNum.ToString() + " / " + itemNum.ToString();
                if (currentNum >= itemNum)
                {
                    if (isAchieved == false)
                    {
                        isAchieved = true;
                        clientSlot.UpdateStatus(isAchieved);
                        UpdateDisplay();
                    }
                }
                else
                {
                    if (isAchieved == true)
                    {
                        isAchieved = false;
                        clientSlot.UpdateStatus(isAchieved);
                        UpdateDisplay();
                    }
                }
            }
        }

        private void UpdateDisplay()
        {
            if (isAchieved)
            {
                textNum.color = clientSlot.finishTextColor;
            }
            else
            {
                textNum.color = Color.white;
            }
        }


        public void initDemandSlot(int _index, string _name, int _num, ClientSlotController _clientSlotController, float width, float height, Sequence aniSequence, float time)
        {
            itemName = _name;
            itemNum = _num;

            // Adds this demand's amount to GameManager's task totals; ReceiveProducts subtracts
            // the same amount.
            GameManager.Instance.UpdateTaskItemNumDic(itemName, itemNum);
            imgIcon.sprite = ItemBase.getItemIcon(itemName);
            RectTransform iconRect = imgIcon.transform.GetComponent<RectTransform>();
            iconRect.sizeDelta = new Vector2(width, height);
            textNum.text = GameManager.Instance.GetItemNumByName(_name).ToString() + " / " + itemNum.ToString();
            isAchieved = false;
            clientSlot = _clientSlotController;

            // The entry animation is four equal appended steps, e.g. time 0.5 gives 0.125 s each.
            float curDuration = time / 4.0f;
            if (iconRect != null)
            {
                aniSequence.Append(iconRect.transform.DOScale(0f, curDuration).From());
            }

            if (imgIcon != null)
            {
                aniSequence.Append(imgIcon.transform.DOShakeRotation(curDuration, 90f, vibrato: 10, randomness: 90f));
            }

            aniSequence.Append(imgIcon.transform.DOShakeRotation(curDuration, 90f, vibrato: 10, randomness: 90f));

            if (textNum != null)
            {
                aniSequence.Append(textNum.DOFade(0.0f, curDuration).From());
            }
            // An amount already held counts at once, without waiting for the next change.
            CheckAchieved(itemName, GameManager.Instance.GetItemNumByName(itemName));
        }

        /// <summary>
        /// 点击按钮提交物品
        /// </summary>
        public void ReceiveProducts()
        {
            Debug.Log("receive product");
            //取消订阅，谁订阅，谁退订。
            GameManager.OnUpdateItemNum -= CheckAchieved;

            // The negative amount is handed over with this slot's position, which later identifies
            // the matching fly-to animation.
            ControlManager.Instance.DeliverItemToClient(itemName, -itemNum, transform.position);

            GameManager.Instance.UpdateTaskItemNumDic(itemName, - itemNum);
            GameManager.Instance.DetermineWhetherResourcesAreUsedUp(itemName);
            SideSlotController.OnFlyToAnimationFinished += OnReceiveAnimationFinished;
        }

        private void OnReceiveAnimationFinished(Vector3 position)
        {
            // Every delivery fires the same event, so only the one ending at this slot's own
            // position counts.
            if(position == transform.position)
            {
                clientSlot.OnReceive();
                SideSlotController.OnFlyToAnimationFinished -= OnReceiveAnimationFinished;
            }
        }
    }

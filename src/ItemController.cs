/*
 * Shows the life stages of a planted crop or animal and the status icon above it, driving both
 * with DOTween. Children under "prefabs" hold one model per stage (seed, grown, produce, die);
 * each stage method activates the matching model, tracks it as the playing item and starts its
 * tween. StatusChange shows one named icon from the instantiated icon canvas with a bobbing loop.
 * Items with a direct "produce" child fill a row of boxes through ItemProduced and turn ready once
 * all are shown; others become ready as soon as they grow. ResetItem returns everything to the
 * hidden base state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/*
* 控制物体的动画和状态图标，播放对应动作。
*/
public class ItemController : MonoBehaviour
{
    /// <summary>
    /// Holds one child per stage; stage methods pick a child by name and deactivate the rest.
    /// </summary>
    private Transform prefabList;
    /// <summary>
    /// Icon canvas instantiated for this item; each child is one status icon, chosen by its name.
    /// </summary>
    private Transform t_statusIcons;

    private Transform currentPlayingIcon;
    /// <summary>
    /// Active stage model; its scale tweens are paused, resumed or killed on status and stage
    /// changes.
    /// </summary>
    private Transform currentPlayingItem;
    private Item itemInfo;

    [SerializeField] private Transform statusIconsCanvasPrefab;
    [SerializeField] private Sprite spHungry;
    /// <summary>
    /// Base local height of a status icon; the bob rises statusIconFlyHeight above it and back.
    /// </summary>
    [SerializeField] private float posY;
    [SerializeField] private Transform pooTransform;

    /// <summary>
    /// Optional direct child named produce; whether it exists decides if the item fills boxes or is
    /// ready right after growing.
    /// </summary>
    private Transform produceNode;
    float statusIconFlyHeight = 10;
    float statusIconAnimTime = 0.5f;

    private void Awake()
    {
        // pooTransform is overwritten by the child lookup below, so a missing Poo child leaves it
        // null whatever the inspector holds.
        prefabList = this.transform.Find("prefabs");
        t_statusIcons = Instantiate(statusIconsCanvasPrefab, this.transform); //所有状态图标

        pooTransform = this.transform.Find("Poo");

        //set all state to false
        foreach (Transform tf in prefabList)
        {
            tf.gameObject.SetActive(false);
        }

        foreach (Transform tf in t_statusIcons)
        {
            // Only the icon named hungry takes its sprite from the inspector field.
            if (tf.name == "hungry")
            {
                tf.GetComponent<Image>().sprite = spHungry;
                tf.GetComponent<Image>().SetNativeSize();
            }
        }

        Init();
    }


    /// <summary>
    /// 初始化物体状态，只保留基础状态
    /// </summary>
    public void ResetItem()
    {
        foreach (Transform tf in prefabList)
        {
            tf.gameObject.SetActive(false);
        }

        HideAllIcons();
        Init();
        ClearUpAnimations();
    }

    private void Init()
    {
        // Re-finds and hides the produce node, and clears any red flash on the current stage.
        currentPlayingIcon = null;

        produceNode = this.transform.Find("produce");
        if (produceNode) produceNode.gameObject.SetActive(false);

        CancelBeforeDie();
    }


    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// 切换状态
    /// </summary>
    /// <param name="statusName"></param>
    public void StatusChange(string statusName)
    {
        // These two names are commands, not icons: they start or stop the red flash on the current
        // stage and show no icon.
        if (statusName == "before_die")
        {
            HandleBeforeDie();
            return;
        }
        else if (statusName == "cancel_before_die")
        {
            CancelBeforeDie();
            return;
        }

        foreach (Transform tf in t_statusIcons)
        {
            if (tf.name == statusName)
            {
                // An icon already shown is left as is, so repeating a status does not restart its
                // bob.
                if (!tf.gameObject.activeInHierarchy)
                {
                    tf.gameObject.SetActive(true);
                    PlayStatusAnimation(tf);
                }
            }
            else
            {
                // A name with no matching icon hides all icons.
                tf.gameObject.SetActive(false);
            }
        }

        // Poo freezes the stage bounce at normal scale; normal resumes it and stops the icon bob.
        if (statusName == "poo")
        {
            //stop state animation
            if (currentPlayingItem)
            {
                currentPlayingItem.DOPause();
                currentPlayingItem.localScale= Vector3.one;
            }
        }
        
        if (statusName == "normal")
        {
            if (currentPlayingItem)
            {
                currentPlayingItem.DOPlay();
            }

            if (currentPlayingIcon)
            {
                currentPlayingIcon.DOKill();
            }
        }
    }


    private void HideAllIcons()
    {
        foreach (Transform tf in t_statusIcons)
        {
            tf.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// 播放状态动画
    /// </summary>
    /// <param name="currentIcon"></param>
    private void PlayStatusAnimation(Transform currentIcon)
    {
        if (currentPlayingIcon)
        {
            currentPlayingIcon.DOKill();
        }

        // An icon still tweening is left alone and does not become the current icon.
        if (currentIcon.IsTweening())
        {
            return;
        }

        currentIcon.localPosition = new Vector3(0, posY, 0);

        currentPlayingIcon = currentIcon;
        // Loops forever, rising 10 units over 0.5 s and back, until killed.
        currentPlayingIcon.DOLocalMoveY(statusIconFlyHeight + posY, statusIconAnimTime).SetLoops(-1, LoopType.Yoyo);
    }


    public void ClearUpAnimations()
    {
        if (currentPlayingIcon)
        {
            currentPlayingIcon.DOKill();
        }

        if (currentPlayingItem)
        {
            currentPlayingItem.DOKill();
        }
    }

    #region 状态切换

    /// <summary>
    /// 种植
    /// </summary>
    public void ItemPlant()
    {
        Init();

        if (currentPlayingIcon)
        {
            currentPlayingIcon.DOKill();
        }

        currentPlayingItem.DOKill();
        HideAllIcons();

        //update prefab and play animation
        foreach (Transform tf in prefabList)
        {
            if (tf.name == "seed")
            {
                tf.gameObject.SetActive(true);
                // Scale is forced to 1 so the plant tween can grow it from zero to 1.
                tf.DOScale(new Vector3(1, 1, 1), 0);
                currentPlayingItem = tf;
                PlayPlantAnimation();
            }
            else
                tf.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// 成熟
    /// </summary>
    public void ItemGrown()
    {
        currentPlayingItem.DOKill();

        foreach (Transform tf in prefabList)
        {
            if (tf.name == "grown")
            {
                tf.gameObject.SetActive(true);

                currentPlayingItem = tf;
                PlayGrownAnimation();
            }
            else
                tf.gameObject.SetActive(false);
        }

        //还没有生产动物，直接在ready状态，可以抓到
        if (produceNode == null)
        {
            StatusChange("ready");
        }
    }

    /// <summary>
    /// 生产资源
    /// </summary>
    public void ItemProductionBegin()
    {
        // Only items without a produce node switch to the produce stage model; items with one show
        // production through ItemProduced.
        if (produceNode != null)
        {
            return;
        }

        currentPlayingItem.DOKill();
        foreach (Transform tf in prefabList)
        {
            if (tf.name == "produce")
            {
                tf.gameObject.SetActive(true);
                currentPlayingItem = tf;
                PlayGrownAnimation();
            }
            else
                tf.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 追加资源
    /// </summary>
    /// <param name="ratio"></param>
    public void ItemProduced(float ratio)
    {
        if (produceNode == null)
        {
            return;
        }

        // The first production report switches to the grown stage and then shows the produce node.
        if (!produceNode.gameObject.activeInHierarchy)
        {
            ItemGrown();
            produceNode.gameObject.SetActive(true);
        }

        Transform boxList = produceNode.Find("box");
        bool readyToHarvest = true;

        //显示箱子满了状态
        if (boxList != null)
        {
            boxList.gameObject.SetActive(true);

            int boxCount = boxList.childCount;
            if (boxCount > 0)
            {
                for (int i = 0; i < boxCount; i++)
                {
                    Transform childTransform = boxList.GetChild(i);
                    // Box i shows once ratio reaches (i+1)/count. With 4 boxes and ratio 0.5,
                    // boxes 0 and 1 show and 2 and 3 stay hidden, so ready needs a ratio of 1.
                    bool enabled = ratio >= (float) (i + 1) / boxCount;
                    //显示的数量，对应的箱子才显示
                    childTransform.gameObject.SetActive(enabled);

                    readyToHarvest &= enabled;
                }
            }
        }


        // With no box node or no boxes, readyToHarvest stays true and any report marks the item
        // ready.
        if (readyToHarvest)
        {
            //箱子装满了
            StatusChange("ready");
        }
    }


    /// <summary>
    /// 死亡和腐烂
    /// </summary>
    public void ItemDie()
    {
        // The stage left behind stops its bounce and red flash, so it is clean when reused.
        CancelBeforeDie();
        if (currentPlayingItem)
        {
            currentPlayingItem.DOKill();
        }
        foreach (Transform tf in prefabList)
        {
            if (tf.name == "die")
            {
                tf.gameObject.SetActive(true);
                currentPlayingItem = tf;
                PlayDieAnimation(true);
            }
            else
                tf.gameObject.SetActive(false);
        }

        StatusChange("die");
    }

    #endregion

    #region 动画

    private void PlayPlantAnimation()
    {
        // From() grows the stage from zero to its current scale of 1 with an overshoot, then the
        // idle bounce starts.
        currentPlayingItem.DOScale(Vector3.zero, 0.5f).From()
            .SetEase(Ease.OutBack).OnComplete(PlayIdleAnimation);
    }

    private void PlayGrownAnimation()
    {
        currentPlayingItem.DOScale(new Vector3(1, 1, 1), 0f);
        // Snaps to 1, then grows to 1.2 with an overshoot over 1 s, without looping.
        currentPlayingItem.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 1f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// 枯萎或成长球体
    /// </summary>
    /// <param name="isSeed"></param>
    private void PlayDieAnimation(bool isSeed = true)
    {
    }

    /// <summary>
    /// 种子枯萎失败，显示死亡动画，黑色特效，然后消失；成熟资源没有时间被收获，消失即可
    /// </summary>
    /// <param name="isSeed"></param>
    private void EndDieAnimation(bool isSeed)
    {
    }

    /// <summary>
    /// 常规成长motion：弹一下
    /// </summary>
    private void PlayIdleAnimation()
    {
        currentPlayingItem.DOScale(new Vector3(1, 1, 1), 0f);
        // Yoyo loop between 1 and (1.2, 1.1, 1.2), 1 s each way, until killed.
        currentPlayingItem.DOScale(new Vector3(1.2f, 1.1f, 1.2f), 1f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }


    #endregion

    #region 即将枯萎

    private void HandleBeforeDie()
    {
        if (currentPlayingItem == null)
        {
            return;
        }

        foreach (Transform tf in currentPlayingItem)
        {
            // The flash uses the first MeshRenderer under each direct child, and the method
            // returns at the first child that has none. Reading material gives the renderer its
            // own instance, so other items keep their color.
            MeshRenderer r = tf.GetComponentInChildren<MeshRenderer>();
            if (r == null) return;

            Color32 flashColor = new Color32(255, 100, 100, 100);
            // The color swings toward a translucent red every 0.25 s and loops until
            // CancelBeforeDie.
            r.material.DOColor(flashColor, 0.25f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        }
    }

    private void CancelBeforeDie()
    {
        if (currentPlayingItem == null)
        {
            return;
        }

        foreach (Transform tf in currentPlayingItem)
        {
            MeshRenderer r = tf.GetComponentInChildren<MeshRenderer>();
            if (r == null) return;

            Color32 white = new Color32(255, 255, 255, 255);
            // The material tween is killed before the color is set to white, so the loop cannot
            // recolor it.
            r.material.DOKill();
            r.material.color = white;
        }
    }

    #endregion

    /// <summary>
    /// 采集挤压/unload, 便便
    /// </summary>
    /// <param name="show"></param>
    public void TogglePoo(bool show)
    {
        if (pooTransform == null)
        {
            return;
        }

        // Only children named poo are toggled; without a Poo node this does nothing.
        foreach (Transform tf in pooTransform)
        {
            if (tf.name == "poo")
            {
                tf.gameObject.SetActive(show);
            }
        }
    }
}

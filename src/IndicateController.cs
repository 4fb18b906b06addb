/*
 * Shows an indicator for each starting resource whose growth buff differs between the current and
 * the next season. Start builds the row if seasons are available, and each season change event
 * runs the same pass again as a coroutine. A changed item gets a fresh indicator, coloured by next
 * season's buff and popped in, and the pass then waits one second. An unchanged item loses any
 * indicator it had. _indicateDic maps each item name to its live indicator.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class IndicateController : MonoBehaviour
{
    #region Private Fields
    [SerializeField] private GameObject _prefab;
    #endregion

    /// <summary>
    /// Keyed by resource name, so it holds at most one indicator per item. An entry is swapped or
    /// removed before its old object finishes shrinking.
    /// </summary>
    Dictionary<string, GameObject> _indicateDic = new Dictionary<string, GameObject>();

    readonly Color _normal  = Color.white;
    readonly Color _disable = Color.gray;
    readonly Color _green   = new Color(197f/255, 238f/255, 93f/255);
    readonly Color _yellow  = new Color(238f/255, 236f/255, 118f/255);
    readonly Color _gray    = new Color(204f/255, 204f/255, 204f/255);

    private void Awake()
    {
        WeatherManager.OnSeasonChange += ChangeIndicateItems;
    }

    private void OnDestroy()
    {
        WeatherManager.OnSeasonChange -= ChangeIndicateItems;
    }

    private void Start()
    {
        if(WeatherManager.Instance.isSeasonAvailable())
        {
            _indicateDic.Clear();
            gameObject.SetActive(true);
            ChangeIndicateItems(WeatherManager.Instance.getCurrentSeason());
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    #region Private Method

    private void ChangeIndicateItems(int curSeason)
    {
        StartCoroutine(IEChangeSprite(curSeason));
    }

    private IEnumerator IEChangeSprite(int curSeason)
    {
        Resource[]  sideList    = LevelDataBase.getInitResources();
        int         nextSeason  = WeatherManager.Instance.getNextSeason();

        for (int i = 0; i < sideList.Length; i++)
        {
            string  itemName    = sideList[i].name;
            Item    itemInfo    = ItemBase.getItemInfo(itemName);

            // Approximately treats tiny float differences as equal, so 1.0 and 1.0000001 count as
            // no change.
            if (!Mathf.Approximately(itemInfo.growthBuff[curSeason], itemInfo.growthBuff[nextSeason]))
            {
                if (_indicateDic.ContainsKey(itemName))
                {
                    RefreshIndicateItem(itemName);
                }
                else
                {
                    CreateIndicateItem(itemName);
                }

                SetBgSprite(itemInfo.growthBuff[nextSeason], itemName);

                // The pause comes only after a changed item, so indicators appear one per second
                // while unchanged items are handled without delay.
                yield return new WaitForSeconds(1f);
            }
            else
            {
                if (_indicateDic.ContainsKey(itemName))
                {
                    RemoveIndicateItem(itemName);
                }
            }
        }
    }

    private void CreateIndicateItem(string itemName)
    {
        GameObject newItem = Instantiate(_prefab, transform);
        newItem.name = itemName;
        _indicateDic.Add(itemName, newItem);
    }

    private void RefreshIndicateItem(string itemName)
    {
        GameObject item = _indicateDic[itemName];

        // The old object shrinks over one second and is destroyed afterwards, while the dictionary
        // already points at the new copy that SetBgSprite styles next.
        DOTween.Sequence()
            .Append(item.transform.DOScale(0f, 1))
            .AppendCallback(()=>{
                Destroy(item);
            });

        GameObject newItem = Instantiate(_prefab, transform);
        newItem.name = itemName;
        _indicateDic[itemName] = newItem;
    }

    private void RemoveIndicateItem(string itemName)
    {
        GameObject item = _indicateDic[itemName];
        _indicateDic.Remove(itemName);

        DOTween.Sequence()
            .Append(item.transform.DOScale(0f, 1))
            .AppendCallback(()=>
            {
                Destroy(item);
            });
    }

    private void SetBgSprite(float growthBuff, string itemName)
    {
        GameObject item = _indicateDic[itemName];

        // Index 1 skips the root's own Image, which comes first in GetComponentsInChildren, so the
        // prefab needs at least one child Image for the icon.
        item.GetComponentsInChildren<Image>()[1].sprite = ItemBase.getItemSeedIcon(itemName);

        // A buff below 0.3 greys out both layers, 0.3 up to under 1.2 gives a yellow background,
        // and 1.2 and above gives a green one; 1.0 is yellow and 1.2 is green.
        if (growthBuff < 0.3f)
        {
            item.GetComponent<Image>().color = _disable;
            item.GetComponentsInChildren<Image>()[1].color = _gray;
        }
        else if (growthBuff < 1.2f)
        {
            item.GetComponent<Image>().color = _yellow;
            item.GetComponentsInChildren<Image>()[1].color = _normal;
        }
        else
        {
            item.GetComponent<Image>().color = _green;
            item.GetComponentsInChildren<Image>()[1].color = _normal;
        }

        // Scale snaps to zero, overshoots to 1.2 over 1.5 seconds, then settles to 1 over 0.5
        // seconds.
        DOTween.Sequence()
            .Append(item.transform.DOScale(0f, 0f))
            .Append(item.transform.DOScale(1.2f, 1.5f))
            .Append(item.transform.DOScale(1f, 0.5f));

        Image[] imgs = item.GetComponentsInChildren<Image>();

        foreach (Image img in imgs)
        {
            img.DOFade(0f, 0f);
            img.DOFade(1f, 2f);
        }
    }
    #endregion
}

/*
 * Each frame maps 1 - CurrentProgress onto the slider, from 0.05 at progress 1 to 0.95 at progress
 * 0.
 */
using UnityEngine;

public class ShovelProgressBar : MonoBehaviour
{
    private void Update()
    {
        transform.GetComponent<UnityEngine.UI.Slider>().value = Mathf.Lerp(0.05f, 0.95f, 1 - ShovelManager.Instance.CurrentProgress);
    }
}

// Stand-in for TextMeshPro (namespace TMPro): a text label as a plain data holder.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36;
        public void SetText(string value) => text = value;
    }
}

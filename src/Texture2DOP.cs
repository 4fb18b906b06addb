/*
 * Supplies the tutorial's grey overlay with a transparent round hole in the middle. Awake uses the
 * tutorialMaskTexture resource when it exists and otherwise paints the RawImage's own texture in
 * place. Inside the radius the hole is fully clear, and outside it alpha fades back to opaque grey
 * over a ring.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Texture2DOP : MonoBehaviour
{
    public Texture2D texture;
    Color newColor;
    const string fileName = "tutorialMaskTexture";
    string path;

    [ContextMenu("InitPicture")]
    void InitPicture()
    {
        ComputeTexture(20, 25);
    }

    public void Awake()
    {
        if (!Resources.Load(fileName))
        {
            Debug.Log("can't find tutorialMaskTexture");
            InitPicture();
        }
        else
        {
            texture = Resources.Load<Texture2D>(fileName);
            GetComponent<RawImage>().texture = texture;
        }
    }

    /// <summary>
    /// 中间透明圆点，radius:圆点半径,edgewidth 过渡厚度
    /// </summary>
    /// <param name="radius"></param>
    /// <param name="edgeWidth"></param>
    public void ComputeTexture(int radius, int edgeWidth)
    {
        path = Path.Combine(Application.dataPath, "Resources");
        path = Path.Combine(path, "tutorialMaskTexture.png");
        // Painting writes into the RawImage's current texture, so that must be a readable
        // Texture2D.
        texture = GetComponent<RawImage>().texture as Texture2D;
        newColor = new Color(0.5f, 0.5f, 0.5f, 0);
        int centerY = texture.height / 2;
        int centerX = texture.width / 2;

        for (int i = 0; i < texture.height; i++)
        {
            for (int j = 0; j < texture.width; j++)
            {
                texture.SetPixel(j, i, Color.grey);
            }
        }

        //visible part
        newColor = new Color(0.5f, 0.5f, 0.5f, 0);
        int moreEdgeDis = edgeWidth * edgeWidth;
        //part outside heavy,but inside light
        for (int i = centerY - radius - edgeWidth; i < centerY + radius + edgeWidth; i++)
        {
            for (int j = centerX - radius - edgeWidth; j < centerX + radius + edgeWidth; j++)
            {
                // Squared distance from the centre minus radius squared, negative exactly inside
                // the circle.
                int curDis = (j - centerX) * (j - centerX) + (i - centerY) * (i - centerY) - radius * radius;
                if (curDis< 0)
                {
                    texture.SetPixel(j, i, newColor);
                }
                //part with changing alpha
                else if (curDis< moreEdgeDis)
                {
                    // Alpha rises linearly with curDis, e.g. radius 20, edge 25: a pixel 30 px
                    // away gives 900 - 400 = 500 and alpha 500 / 625 = 0.8; the fade ends where
                    // squared distance reaches r² + e², about 32 px, well inside the loop's
                    // square.
                    texture.SetPixel(j, i, new Color(0.5f, 0.5f, 0.5f, (float)curDis / moreEdgeDis));
                }
            }
        }
        // The written pixels reach the GPU only when applied after them.
        texture.Apply();
    }

    /// <summary>
    /// 图片转为二进制进而保存为PNG
    /// </summary>
    /// <param name="_texture">目标图片</param>
    /// <param name="_fullPath">文件输出地址</param>
    public static void SaveTextureAsPNG(Texture2D _texture, string _fullPath)
    {
        byte[] _bytes = _texture.EncodeToPNG();

        File.WriteAllBytes(_fullPath, _bytes);//创建Png图片

        // Integer division rounds the logged size down to whole kilobytes.
        Debug.Log(_bytes.Length / 1024 + "Kb was saved as: " + _fullPath);

    }
}

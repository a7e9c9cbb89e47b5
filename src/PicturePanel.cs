/*
 * Fills one page of the picture grid with clones of a button template.
 */
using UnityEngine;

public class PicturePanel : MonoBehaviour
{
    // 每个Panel包含16张图片
    public void Init(int index, Transform template)
    {
        // The page index is 1-based: page 1 gets pictures 0 to 15, page 2 gets 16 to 31, and so
        // on, and each clone's PictureButton.Init receives that overall number.
        for (int i = (index - 1) * 16; i < (index - 1) * 16 + 16; i++)
        {
            var go = GameObject.Instantiate(template);
            go.name = string.Format("Picture {0}", i);
            go.SetParent(transform);
            go.localPosition = Vector3.zero;
            go.localScale = template.localScale;
            var btn = go.GetComponent<PictureButton>();
            btn.Init(i);
            go.gameObject.SetActive(true);
        }
    }
}

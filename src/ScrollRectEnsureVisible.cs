using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls its ScrollRect so an item of the content sits in the middle, placed by its index among the
/// content's children: the first at the top, the last at the bottom.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectEnsureVisible : MonoBehaviour
{
    public void CenterOnItem(RectTransform target)
    {
        var scrollRect = GetComponent<ScrollRect>();
        var content = scrollRect.content;
        for (int i = 0; i < content.childCount; i++)
        {
            if (content.GetChild(i) == target)
            {
                scrollRect.verticalNormalizedPosition = content.childCount > 1 ? 1f - (float)i / (content.childCount - 1) : 1f;
                return;
            }
        }
    }
}

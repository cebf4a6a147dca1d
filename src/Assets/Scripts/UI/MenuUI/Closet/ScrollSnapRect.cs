using UnityEngine;
using UnityEngine.UI;

// A horizontal paged scroll view: each child of the ScrollRect's content is a page; it rests on one page.
[RequireComponent(typeof(ScrollRect))]
public class ScrollSnapRect : MonoBehaviour
{
    public void SetPage(int page)
    {
        ScrollRect scrollRect = GetComponent<ScrollRect>();
        int pageCount = scrollRect.content.childCount;

        page = Mathf.Clamp(page, 0, Mathf.Max(0, pageCount - 1));
        // Example: with 5 pages, page 2 gives 2 / 4 = 0.5. With one page or none, the position is
        // 0.
        scrollRect.horizontalNormalizedPosition = pageCount > 1 ? (float)page / (pageCount - 1) : 0f;
    }
}

/*
 * Slides a panel into view when the pause panel raises OnShowDrawing. It animates the anchored Y
 * between the panel's own height and 0 over one second with an OutQuint ease. HandleHide is
 * private and is not subscribed to any event here.
 */
using DG.Tweening;
using TelneRen.UI;
using System.Collections;
using UnityEngine;

public class DrawingPanel : PanelBase
{
    private TopBarPanel _topBarPanel;
    private PausePanel _pausePanel;

    private void HandleShow()
    {
        Show();
    }

    private void HandleHide()
    {
        Hide();
    }

    /// <summary>
    /// Subscribes on every enable and unsubscribes from the same pause panel on disable, keeping at
    /// most one subscription.
    /// </summary>
    private void OnEnable()
    {
        _pausePanel = FindObjectOfType<PausePanel>();
        if (_pausePanel != null)
            _pausePanel.OnShowDrawing += HandleShow;
    }

    private void OnDisable()
    {
        if (_pausePanel != null)
            _pausePanel.OnShowDrawing -= HandleShow;
    }

    protected override IEnumerator ShowAnimation()
    {
        CachedRectTransform.DOAnchorPosY(0, 1f, false).SetEase(Ease.OutQuint);
        yield return new WaitForSeconds(1f);
    }

    protected override IEnumerator HideAnimation()
    {
        CachedRectTransform.DOAnchorPosY(CachedRectTransform.rect.size.y, 1f).SetEase(Ease.OutQuint);
        yield return new WaitForSeconds(1);
    }

    protected override void ShowImmediate()
    {
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, 0);
    }

    protected override void HideImmediate()
    {
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, CachedRectTransform.rect.size.y);
    }
}

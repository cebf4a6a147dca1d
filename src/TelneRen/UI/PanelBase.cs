/*
 * Shows and hides a panel through overridable hooks, with at most one show or hide coroutine
 * running at a time. Show activates the object, stops any running animation, refreshes content
 * through UpdateInfo and raises OnShowStarted. It then animates or applies the shown state at
 * once. Hide mirrors this and raises OnHideEnded when hiding finishes. Subclasses may replace
 * Init, UpdateInfo and the four animation and immediate hooks.
 */
using System;
using System.Collections;
using TelneRen.Tweening;
using TelneRen.Utils;
using UnityEngine;

namespace TelneRen.UI
{
    // A UI screen. It stays active while hidden (callers find it by name and listen from OnEnable);
    // Show/Hide run the show or hide animation, by default a fade of the canvas group that also turns its input on or off.
    public class PanelBase : OptimizedGameObject
    {
        private const float FadeDuration = 0.25f;

        public event Action OnShowStarted;
        public event Action OnHideStarted;
        public event Action OnHideEnded;

        /// <summary>
        /// Handle of the coroutine in progress, so a later call can stop it midway.
        /// </summary>
        private Coroutine running;

        private void Awake()
        {
            // Runs when the object first becomes active. For an inactive panel, Show's
            // SetActive(true) triggers it at once, so Init precedes UpdateInfo.
            Init();
        }

        protected virtual void Init()
        {
        }

        public void Show(bool animated = true)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            // Lets Show interrupt a running hide, in which case that hide's OnHideEnded never
            // fires.
            StopRunning();
            UpdateInfo();
            if (OnShowStarted != null)
            {
                OnShowStarted();
            }
            // Under an inactive parent no coroutine can start, so the shown state is applied at
            // once.
            if (animated && gameObject.activeInHierarchy)
            {
                running = StartCoroutine(ShowAnimation());
            }
            else
            {
                ShowImmediate();
            }
        }

        public void Hide(bool animated = true)
        {
            StopRunning();
            if (OnHideStarted != null)
            {
                OnHideStarted();
            }
            if (animated && gameObject.activeInHierarchy)
            {
                running = StartCoroutine(HideThenEnd());
            }
            else
            {
                HideImmediate();
                // Without animation, OnHideEnded fires before Hide returns.
                HideEnded();
            }
        }

        protected virtual void UpdateInfo()
        {
        }

        protected virtual IEnumerator ShowAnimation()
        {
            SetInteractable(true);
            // Starts from the current alpha, so an interrupted fade resumes without a jump. From
            // 0.4, the remaining 0.6 still takes the full 0.25 s.
            yield return TweenUtils.TweenFloat(CachedCanvasGroup.alpha, 1f, FadeDuration, 0f, EaseType.Linear, SetAlpha);
        }

        protected virtual IEnumerator HideAnimation()
        {
            SetInteractable(false);
            yield return TweenUtils.TweenFloat(CachedCanvasGroup.alpha, 0f, FadeDuration, 0f, EaseType.Linear, SetAlpha);
        }

        protected virtual void ShowImmediate()
        {
            SetInteractable(true);
            SetAlpha(1f);
        }

        protected virtual void HideImmediate()
        {
            SetInteractable(false);
            SetAlpha(0f);
        }

        private IEnumerator HideThenEnd()
        {
            yield return HideAnimation();
            running = null;
            HideEnded();
        }

        private void HideEnded()
        {
            if (OnHideEnded != null)
            {
                OnHideEnded();
            }
        }

        private void StopRunning()
        {
            if (running != null)
            {
                StopCoroutine(running);
                running = null;
            }
        }

        private void SetAlpha(float alpha)
        {
            CachedCanvasGroup.alpha = alpha;
        }

        private void SetInteractable(bool on)
        {
            CachedCanvasGroup.interactable = on;
            // With raycasts off, a hidden panel lets clicks through to whatever lies behind it.
            CachedCanvasGroup.blocksRaycasts = on;
        }
    }
}

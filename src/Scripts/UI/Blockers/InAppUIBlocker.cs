/*
 * A full-screen wait menu. Setting IsBlocked to true presents it through MenuManager, and setting
 * it to false raises its closed event. While it is shown, the dots cycle every half second and the
 * menu stays locked until a minimum wait has passed: three seconds in production, a tenth of a
 * second otherwise. The full-screen close button unblocks the menu and raises
 * BlockRemovedManually.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace UI.Blockers
{
    public class InAppUIBlocker : CommonMenu, IBlocker
    {
        static readonly TimeSpan MinWaitingTimeDev = TimeSpan.FromSeconds(0.1f);
        static readonly TimeSpan MinWaitingTimeProd = TimeSpan.FromSeconds(3);
        static readonly TimeSpan DotsAnimTime = TimeSpan.FromSeconds(0.5f);

        [SerializeField]
        private TextV2 text;
        [SerializeField]
        private TextV2 dots;

        private List<string> loadingSymbols;
        private int index;

        public bool IsBlocked
        {
            get { return IsShowing; }
            set
            {
                if (value)
                {
                    Block();
                }
                else
                {
                    Unblock();
                }
            }
        }

        /// <summary>
        /// The empty default handler lets the event be invoked without a null check.
        /// </summary>
        public event Action BlockRemovedManually = () => { };

        protected override void Awake()
        {
            base.Awake();

            loadingSymbols = new List<string>();
            loadingSymbols.Add(".");
            loadingSymbols.Add("..");
            loadingSymbols.Add("...");
            index = 0;

            text.text = LocalizationManager.Instance.Get("store.pleasewait");
            dots.text = loadingSymbols[index];
            
            FullscreenCloseButtonClicked.AddListener(OnCloseButtonClicked);
        }

        private void Block()
        {
            // Calling Block while the menu is already shown does nothing.
            if (IsShowing)
            {
                return;
            }

            MenuManager.Instance.Present<InAppUIBlocker>();
        }

        public override void Show()
        {
            base.Show();
            index = 0;
            // Only CoAllowClickTimeout releases this lock, after the minimum wait.
            Lock();
            StartCoroutine(CoAllowClickTimeout());
            StartCoroutine(CoDots());
        }

        public override void Hide()
        {
            base.Hide();
            this.gameObject.SetActive(false);
        }

        private IEnumerator CoAllowClickTimeout()
        {
            float waitingTime = (float)(Game.IsProduction ? MinWaitingTimeProd : MinWaitingTimeDev).TotalSeconds;
            yield return new WaitForSeconds(waitingTime);
            Unlock();
        }

        private IEnumerator CoDots()
        {
            while (true)
            {
                // Going back to index 0 after the third symbol makes the dots cycle through one,
                // two and three.
                if (index == loadingSymbols.Count)
                {
                    index = 0;
                }

                dots.text = loadingSymbols[index];
                yield return new WaitForSeconds((float)DotsAnimTime.TotalSeconds);
                index++;
            }
        }

        private void Unblock()
        {
            if (!IsShowing)
            {
                return;
            }

            // Unblocking raises the menu-closed event instead of calling Hide directly.
            RaiseMenuClosed();
        }

        private void OnCloseButtonClicked()
        {
            Unblock();
            // The event is raised on every close click, even when Unblock returned early.
            BlockRemovedManually();
        }
    }
}

/*
 * Presents a please-wait blocker menu through MenuManager when IsBlocked is set true, and closes
 * it through RaiseMenuClosed when set false. Each Show resets the dots, calls Lock, unlocks after
 * MinWaitingTime and cycles the dots text every DotsAnimTime. The fullscreen close button unblocks
 * and then raises BlockRemovedManually.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Blockers
{
	public class InAppUIBlocker : CommonMenu, IBlocker
	{
		private static readonly TimeSpan MinWaitingTime = TimeSpan.FromSeconds(3);
		private static readonly TimeSpan DotsAnimTime = TimeSpan.FromSeconds(0.5f);

		[SerializeField]
		private TextV2 text;
		[SerializeField]
		private TextV2 dots;

		/// <summary>
		/// Initialized with an empty delegate, so OnCloseButtonClicked can invoke it without a null
		/// check.
		/// </summary>
		public event Action BlockRemovedManually = delegate {};

		private List<string> loadingSymbols;
		private int index = 0;

		public bool IsBlocked 
		{
			get
			{
				return IsShowing;
			}
			set
			{
				if(value)
				{
					Block();
				}
				else
				{
					Unblock();
				}
			}
		}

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
			if(IsShowing)
			{
				return;
			}

			MenuManager.Instance.Present<InAppUIBlocker>();
		}

		public override void Show()
		{
			base.Show();
			index = 0;
			Lock();
			StartCoroutine(CoAllowClickTimeout());
			StartCoroutine(CoDots());
		}

		public override void Hide()
		{
			base.Hide();
			// Deactivating the object also stops the coroutines, including the endless CoDots
			// loop.
			gameObject.SetActive(false);
		}

		IEnumerator CoAllowClickTimeout()
		{
			yield return new WaitForSeconds((float)MinWaitingTime.TotalSeconds);
			Unlock();
		}

		IEnumerator CoDots()
		{
			while(true)
			{
				// The index wraps to 0 after the last entry, so ".", "..", "..." repeats every 1.5
				// s.
				if(index == loadingSymbols.Count)
				{
					index = 0;
				}
				
				dots.text = loadingSymbols[index];

				float waitTime = (float)DotsAnimTime.TotalSeconds;
				yield return new WaitForSeconds(waitTime);
				
				index ++;
			}
		}

		private void Unblock()
		{
			if(!IsShowing)
			{
				return;
			}

			RaiseMenuClosed();
		}

		private void OnCloseButtonClicked()
		{
			Unblock();
			BlockRemovedManually();
		}
	}
}

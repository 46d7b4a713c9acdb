/*
 * Simulates a store in the game process: price requests, payments and restores each finish after a
 * one-second coroutine delay on Game.Instance and then raise the base store's events. Products
 * without a price get a random one. If local settings hold a failed purchase id at construction,
 * that purchase is replayed one frame later and the stored id is cleared at once.
 * BeforeFakeItemPurchased fires before every simulated purchase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Billing
{
	internal class StoreFake : IStore
	{
		/// <summary>
		/// The empty default delegate lets the event be raised with no subscribers without a null
		/// check.
		/// </summary>
		public event Action BeforeFakeItemPurchased = delegate()
		{
		};

		public StoreFake(List<InApp> inApps)
		{
			this.products = new List<InApp>();
			// The caller's list itself is kept, so prices set in PricesReceived change the
			// caller's InApp objects.
			this.products = inApps;
			if (!string.IsNullOrEmpty(Settings.Instance.LocalSave.FailedIAPID))
			{
				Game.Instance.StartCoroutine(this.CoRetryFailedPurchase(Settings.Instance.LocalSave.FailedIAPID));
				// The id is cleared right after the coroutine starts, before its events run on the
				// next frame.
				Settings.Instance.LocalSave.FailedIAPID = null;
			}
		}

		public override void Dispose()
		{
		}

		/// <summary>
		/// The ids and consumable flags are ignored, and prices come from the products list.
		/// </summary>
		public override void RequestPrices(string[] ids, bool[] consumableTypes)
		{
			Game.Instance.StartCoroutine(this.CoRequestPrices());
		}

		private IEnumerator CoRequestPrices()
		{
			yield return new WaitForSeconds((float)StoreFake.WaitingTimePrices.TotalSeconds);
			this.PricesReceived();
			yield break;
		}

		public override void CancelRequestPrices()
		{
		}

		public override bool CanMakePayments()
		{
			return true;
		}

		public override void RequestPayment(string productId)
		{
			Game.Instance.StartCoroutine(this.CoRequestPayment(productId));
		}

		public override void FinalizeSuccessfulPayment(string productId, string transactionId)
		{
		}

		private IEnumerator CoRequestPayment(string productId)
		{
			yield return new WaitForSeconds((float)StoreFake.WaitingTimePurchase.TotalSeconds);
			this.BeforeFakeItemPurchased();
			this.OnItemPurchased(productId);
			yield break;
		}

		public override bool CanRestorePurchases()
		{
			return true;
		}

		public override void RestorePurchases()
		{
			Game.Instance.StartCoroutine(this.CoRestorePurchases());
		}

		private IEnumerator CoRestorePurchases()
		{
			yield return new WaitForSeconds((float)StoreFake.WaitingTimePurchase.TotalSeconds);
			this._PurchasesRestored();
			yield break;
		}

		private void PricesReceived()
		{
			foreach (InApp inApp in this.products)
			{
				if (inApp.Price == 0f)
				{
					// A price of 0 counts as unset. Next(10) gives 0 to 9 and 0.99 is added, e.g.
					// 3 gives 3.99, and the text adds a no-break space and a ruble sign.
					inApp.Price = (float)(StoreFake.staticRandom.Next(10) + 0.99);
					inApp.PriceString = inApp.Price + "\u00a0₽";
				}
				// This is raised for every product, including ones priced on an earlier request.
				base.RaiseProductInfoReceived(inApp.ShopProductId, inApp.PriceString);
			}
		}

		private void _PurchasesRestored()
		{
			// The count runs from 1 to Count - 1 and indices may repeat. A list with a single
			// product gives a count of 1, and an empty list makes Next throw.
			for (int count = StoreFake.staticRandom.Next(1, this.products.Count), i = 0; i < count; i++)
			{
				int index = StoreFake.staticRandom.Next(this.products.Count);
				// Consumable picks are skipped, so a restore can report no items and still finish.
				if (!this.products[index].IsConsumable)
				{
					string shopProductId = this.products[index].ShopProductId;
					base.RaiseItemPurchased(shopProductId, string.Empty);
				}
			}
			base.RaiseRestorePurchasesFinished();
		}

		private void OnItemPurchased(string shopProductId)
		{
			base.RaiseItemPurchased(shopProductId, string.Empty);
		}

		private IEnumerator CoRetryFailedPurchase(string productId)
		{
			UnityEngine.Debug.Log("StoreFake.CoRetryFailedPurchase, productId:" + productId);
			yield return null;
			UnityEngine.Debug.Log("StoreFake.CoRetryFailedPurchase, raising events");
			this.BeforeFakeItemPurchased();
			this.OnItemPurchased(productId);
			yield break;
		}

		private List<InApp> products;

		private static readonly TimeSpan WaitingTimePrices = TimeSpan.FromSeconds(1.0);

		private static readonly TimeSpan WaitingTimePurchase = TimeSpan.FromSeconds(1.0);

		private static System.Random staticRandom = new System.Random();
	}
}

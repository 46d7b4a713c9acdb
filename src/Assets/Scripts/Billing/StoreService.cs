/*
 * Routes in-app purchases between the game and a platform store through one shared singleton. Init
 * builds the product lists, picks a store and a validator, subscribes to store events and requests
 * prices. A coroutine then holds purchase callbacks in a queue until config, sync and login state
 * allow them to run. A store purchase is either finished at once or parked in
 * transactionsToValidate until a receipt check confirms it. Finished and failed real payments end
 * in OnRealStorePaymentFullyFinished, which counts, saves, finalizes and lifts the blocker once no
 * real payments remain; local products are bought with coins instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Billing;
using Plugins;
using UI.Blockers;
using UnityEngine;
using Newtonsoft.Json;
using Utils;

namespace Billing
{
	public class StoreService : SaveGame.ISaveable
	{
        // Total count of bought IAPs (from shop bundles as well)
        public const string BoughtIAPCountKey = "StoreService.BoughtIAPCount";
        /// <summary>
        /// Written to the server save under BoughtIAPCountKey. After a save loads it is raised to
        /// at least the shop's bought-bundle count, and each completed real store purchase adds
        /// one.
        /// </summary>
        public int BoughtIAPCount { get; private set; }

        public enum StorePriceType
		{
			Local,
			Shop,
		}

		/// <summary>
		/// Created eagerly, and the private constructor prevents a second instance; nothing here
		/// works until Init has been called.
		/// </summary>
		public static readonly StoreService Instance = new StoreService();
		private StoreService() { }

		/// <summary>
		/// Both events start with an empty delegate, so they can be raised without a null check.
		/// ProductInfoReceived fires for each local product on every price request, and for a store
		/// product when its price arrives.
		/// </summary>
		public event Action<InApp> ProductInfoReceived = delegate { };
		public event Action<ProductId> PurchaseReceived = delegate { };

		private List<InApp> inApps;
		private List<InApp> localInApps;
		/// <summary>
		/// Local product the player could not afford. After the next successful real purchase it is
		/// retried, and a real payment that ends unpurchased clears it.
		/// </summary>
		private InApp lastRequestedLocalInApp;
		/// <summary>
		/// Product ids with a store payment in flight. RequestPayment adds without checking for
		/// duplicates, and each finish removes one entry.
		/// </summary>
		private List<ProductId> activeRealPayments = new List<ProductId>();
		private UI.Blockers.IBlocker blocker;

		// Pending actions until data loaded
		private List<System.Action> pendingActions = new List<System.Action>();
		/// <summary>
		/// Set when a receipt check is requested while pendingActions is still non-null; the check
		/// then runs once when the queue is flushed. pendingActions becoming null marks the end of
		/// the waiting phase.
		/// </summary>
		private bool pendingReceiptCheck;

		/// <summary>
		/// Store transactions awaiting receipt validation, keyed by transaction id with ordinal
		/// comparison. A repeated id overwrites the earlier entry.
		/// </summary>
		private Dictionary<string, InApp> transactionsToValidate = new Dictionary<string, InApp>(StringComparer.Ordinal);
		private IIOSIAPValidator iosIAPValidator;
		/// <summary>
		/// Analytics reports held per transaction id until validation succeeds, so the receipt type
		/// can be passed along. Dictionary.Add throws if the same id arrives twice before it is
		/// consumed.
		/// </summary>
		private Dictionary<string, System.Action<IOSIAPValidator.ReceiptType>> purchasesForAnalytics = new Dictionary<string, System.Action<IOSIAPValidator.ReceiptType>>();

		private class ActivePayment
		{
			public ActivePayment(ProductId id)
			{
				this.ProductId = id;
			}

			public ProductId ProductId { get; private set; }
		}

		public IStore Store { get; private set; }

		/// <summary>
		/// Returns early when a store already exists, so repeated calls do nothing until Dispose
		/// clears Store.
		/// </summary>
		public void Init()
		{
			if (Store != null)
			{
				return;
			}

			inApps = InAppFactory.InApps();
			localInApps = new List<InApp>();
			localInApps.Add(new InAppMyLocalInApp(ProductId.MyLocalInApp, "inAppMyInApp"));

			// The Android validator also serves as the generic validator, so reachability checks
			// and transaction validity for purchases go through it.
			var androidIapValidator = new AndroidIAPValidator("com.torralio.DeadAheadTactics", Game.Instance);
			this.iosIAPValidator = androidIapValidator;
			Store = new AndroidStore(MainThreadQueue.Instance.BeginInvokeOnMainThread, androidIapValidator, !Game.IsProduction);

			// Platform-specific events are hooked only when the store is of that type; Dispose
			// unhooks the same pairs.
			if (Store is StoreIOS)
			{
				(Store as StoreIOS).BeforeItemPurchasedIos += OnBeforeItemPurchasedIos;
				(Store as StoreIOS).ItemPurchasedIos += OnItemPurchasedIos;
			}

			if (Store is AndroidStore)
			{
				(Store as AndroidStore).OnItemPurchasedAndroid += OnItemPurchasedAndroid;
			}

			// Falls back to a fake store and fake validator when no store exists; the fake store's
			// pre-purchase event triggers the same receipt check.
			if (Store == null)
			{
				this.iosIAPValidator = new IOSIAPValidatorFake(Game.Instance);
				Store = new StoreFake(inApps);
				(Store as StoreFake).BeforeFakeItemPurchased += OnBeforeItemPurchasedIos;
			}

			Store.ProductInfoReceived += OnProductInfoReceived;
			Store.ItemPurchased += OnRealStoreItemPurchased;
			Store.PaymentFailed += OnRealStorePaymentFailed;
			Store.RestorePurchasesFinished += OnRestorePurchasesFinished;
			Store.LocaleLoaded += OnLocaleLoaded;

			Game.Instance.ApplicationQuitting += Dispose;

			// The price handlers are attached above before this request, so replies are not
			// missed.
			RequestPrices();

            SaveGame.SaveGameService.Instance.Loaded += OnSaveLoaded;
            // Starts the polling coroutine that eventually sets pendingActions to null and replays
            // queued purchases.
            Game.Instance.StartCoroutine(CoDoPendingActionsWhenAllowed());
		}

		private void Dispose()
		{
			if (Store != null)
			{
				// Does nothing when Store is already null, so a second call is a no-op; local
				// products are disposed and the list dropped.
				foreach (var iap in localInApps)
				{
					iap.Dispose();
				}
				localInApps = null;

				if (Store is StoreIOS)
				{
					(Store as StoreIOS).BeforeItemPurchasedIos -= OnBeforeItemPurchasedIos;
					(Store as StoreIOS).ItemPurchasedIos -= OnItemPurchasedIos;
				}

				if (Store is AndroidStore)
				{
					(Store as AndroidStore).OnItemPurchasedAndroid -= OnItemPurchasedAndroid;
				}

				Store.ProductInfoReceived -= OnProductInfoReceived;
				Store.ItemPurchased -= OnRealStoreItemPurchased;
				Store.PaymentFailed -= OnRealStorePaymentFailed;
				Store.RestorePurchasesFinished -= OnRestorePurchasesFinished;
				Store.LocaleLoaded -= OnLocaleLoaded;

				Store.Dispose();
				Store = null;
			}
		}

        void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
        {
            // Only the server saver receives the count; nothing is written to the local saver.
            saverServer.SaveItem(BoughtIAPCountKey, BoughtIAPCount);
        }

        void SaveGame.ISaveable.CleanupBeforeOnLoad() { }

        void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
        {
            // Defaults to 0 when the key is absent.
            BoughtIAPCount = loaderServer.LoadItem(BoughtIAPCountKey, 0);
        }

        private void OnSaveLoaded()
        {
            // Example: a loaded count of 2 with 5 shop bundles bought gives 5.
            BoughtIAPCount = Math.Max(Shop.Instance.BoughtShopBundlesCount, BoughtIAPCount);
        }

        /// <summary>
        /// Moves the manual-removal subscription from the old blocker to the new one. Passing null
        /// only detaches the current blocker, after which payment and restore calls skip blocking.
        /// </summary>
        public void SetBlocker(IBlocker blocker)
		{
			if (this.blocker != null)
			{
				this.blocker.BlockRemovedManually -= OnBlockRemovedManually;
				this.blocker = null;
			}

			this.blocker = blocker;

			if (blocker != null)
			{
				this.blocker.BlockRemovedManually += OnBlockRemovedManually;
			}
		}

		public void RequestPrices()
		{
			// On non-console platforms a debug switch can skip every price request, local ones
			// included.
			if (!Application.isConsolePlatform)
			{
				if (DebugDefines.NoStorePrices)
				{
					return;
				}
			}

			// Local prices are announced synchronously before the store is asked.
			SendLocalPrices();

			// Both arrays come from the same list in the same order, so index i in each describes
			// the same product.
			var ids = inApps.Select(inApp => inApp.ShopProductId).ToArray();
			var consumable = inApps.Select(inApp => inApp.IsConsumable).ToArray();

			Store.RequestPrices(ids, consumable);
		}

		private void SendLocalPrices()
		{
			foreach (var inApp in localInApps)
			{
				ProductInfoReceived(inApp);
			}
		}

		public void CancelRequestPrices()
		{
			Store.CancelRequestPrices();
		}

        public bool CanMakePayments()
        {
            return Store.CanMakePayments();
        }

		public void RequestPayment(ProductId id)
		{
			// A debug flag can turn every request into a free grant that never reaches the store.
			var forFree = DebugDefines.IsFreePurchases;

			RequestPayment(id, forFree);
		}

		public void RequestPaymentForFree(ProductId id)
		{
			RequestPayment(id, true);
		}

		private void RequestPayment(ProductId id, bool forFree)
		{
			// Unknown ids are ignored silently.
			var inApp = GetInAppById(id);
			if (inApp == null)
			{
				return;
			}

			if (forFree)
			{
				// Free grants reuse the store-purchase path with an empty transaction id, and
				// forFree skips validation there. The id never enters activeRealPayments, so the
				// blocker is not touched.
				OnRealStoreItemPurchasedInternal(inApp.ShopProductId, string.Empty, true);
				return;
			}

			// The blocker stays up until every active real payment has finished.
			if (blocker != null)
			{
				blocker.IsBlocked = true;
			}
			activeRealPayments.Add(id);

			if (iosIAPValidator != null)
			{
				// The store is asked only when the validation server answered recently or answers
				// now. Otherwise the payment is closed as not purchased, which also removes the id
				// from activeRealPayments, and a connection error alert is shown.
				iosIAPValidator.CheckReachability(success =>
				{
					if (success)
						Store.RequestPayment(inApp.ShopProductId);
					else
					{
						OnRealStorePaymentFullyFinished(inApp, string.Empty, false);
						NativeAlert.Instance.Show(LocalizationManager.Instance.Get("network.conn_error"));
					}
				});
			}
			else
			{
				Store.RequestPayment(inApp.ShopProductId);
			}
		}

		public void RequestLocalPayment(ProductId id)
		{
			var inApp = GetLocalInAppById(id);
			if (inApp == null)
			{
				return;
			}

			// When coins fall short the product is remembered instead of bought, so a later
			// successful real purchase can retry it. Example: price 500 with 300 coins stores it
			// and returns.
			if (inApp.Price > MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins))
			{
				lastRequestedLocalInApp = inApp;
				return;
			}

			IOSLogger.Log("StoreService, local product '" + id + "' successfully purchased.");

			// The price is truncated to int before removal. isLocal true makes
			// FinishValidatedPayment skip store finalization and the purchase count.
			MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, (int)inApp.Price);

			FinishValidatedPayment(inApp, string.Empty, true);
		}

        private void OnEasyBuy(bool isAccepted, ProductId coinPackIAPToBuy)
        {
            // Declining does nothing; accepting starts a normal store payment for the given
            // product.
            if (!isAccepted)
            {
                return;
            }

            RequestPayment(coinPackIAPToBuy);
        }

        public bool CanRestorePurchases()
		{
			return Store.CanRestorePurchases();
		}

		public void RestorePurchases()
		{
			if (blocker != null)
			{
				blocker.IsBlocked = true;
			}
			// The blocker is lifted by OnRestorePurchasesFinished, whatever payments are still
			// active.
			Store.RestorePurchases();
		}

		private void OnProductInfoReceived(string productId, string formattedPrice)
		{
			Debug.Log("StoreService, price received. Id: " + productId + ", price: " + formattedPrice);

			// Prices for ids not in inApps are logged and dropped.
			var iap = inApps.FirstOrDefault(i => string.Equals(i.ShopProductId, productId, StringComparison.Ordinal));
			if (iap != null)
			{
				iap.PriceString = formattedPrice;
                ProductInfoReceived(iap);
            }
		}

		private void OnRealStoreItemPurchased(string productId, string transactionId)
		{
            OnRealStoreItemPurchasedInternal(productId, transactionId, false);
		}

        private void OnRealStoreItemPurchasedInternal(string productId, string transactionId, bool forFree)
        {
            IOSLogger.Log("StoreService, product '" + productId + "' purchased by store.");

            // Until the startup coroutine clears pendingActions, purchases are wrapped in a
            // closure and replayed later with the same arguments. The replay enters this method
            // again once the list is null, so it proceeds.
            if (pendingActions != null)
            {
                IOSLogger.Log("Purchase queued");

                pendingActions.Add(delegate {
                    OnRealStoreItemPurchasedInternal(productId, transactionId, forFree);
                });
                return;
            }

            var iap = inApps.FirstOrDefault(i => i.ShopProductId.Equals(productId, StringComparison.Ordinal));
            if (iap == null)
            {
                return;
            }
            
            // A real purchase finishes at once only if the validator already marked the
            // transaction valid. Otherwise it waits in transactionsToValidate for the outcome of
            // the next receipt check. Free grants and a missing validator skip this.
            if (!forFree && iosIAPValidator != null && !iosIAPValidator.IsTransactionValid(transactionId))
            {
                IOSLogger.Log(string.Format("StoreService, added transaction {0} to validate productId: {1}", transactionId, productId));
                transactionsToValidate[transactionId] = iap;
            }
            else
            {
                FinishValidatedPayment(iap, transactionId, false);
            }
        }

        private void OnItemPurchasedIos(string productId, string price, string currency, string transactionId, bool isRestored)
        {
            // The analytics call waits until receipt validation reports whether the receipt is
            // sandbox, and reads BoughtIAPCount at that later time.
            Action<IOSIAPValidator.ReceiptType> onCompleted = (receiptType) => 
            {
                bool isSandbox = receiptType == IOSIAPValidator.ReceiptType.Sandbox;

                Analytics.Instance.OnItemPurchasedIos(productId, price, currency, transactionId, isRestored, isSandbox, BoughtIAPCount);
            };
            
            purchasesForAnalytics.Add(transactionId, onCompleted);
        }

        void OnItemPurchasedAndroid(string productId, string transactionId, string price, string currency, bool isSandbox)
        {
            // Reports through the same analytics call as iOS, with isRestored false and a fixed
            // purchase count of 1.
            Analytics.Instance.OnItemPurchasedIos(productId, price, currency, transactionId, false, isSandbox, 1);
        }

        private void OnBeforeItemPurchasedIos()
        {
            // A check requested before startup completes is only recorded, so several such
            // requests collapse into one later check.
            if (pendingActions != null)
            {
                IOSLogger.Log("Receipt check queued");
                pendingReceiptCheck = true;
                return;
            }

            iosIAPValidator.ValidateAppReceipt((result, receiptType) => 
            {
                switch(result)
                {
                    case IOSIAPValidator.ValidationResult.Failed:
                        OnValidationFailed();
                        break;
                    case IOSIAPValidator.ValidationResult.Success:
                        OnValidationSucceeded(receiptType);
                        break;
                    // Cancelled results leave transactionsToValidate untouched, so those
                    // transactions wait for a later check.
                    case IOSIAPValidator.ValidationResult.Cancelled:
                    default:
                        IOSLogger.Log("iosIAPValidator.ValidateAppReceipt cancelled");
                        break;
                }
            });
        }

        private void OnValidationFailed()
        {
            IOSLogger.Log("iosIAPValidator.ValidateAppReceipt failed");
            
            // In non-production builds with the fake store, the first waiting product id is stored
            // in local settings.
            if (!Game.IsProduction && (Store as StoreFake) != null && transactionsToValidate.Count > 0)
            {
                Settings.Instance.LocalSave.FailedIAPID = transactionsToValidate.Values.First().ShopProductId;
            }

            // Each waiting transaction is closed as not purchased. Entries are not removed here,
            // so they stay in transactionsToValidate and a later successful check can still finish
            // them.
            foreach (var kv in transactionsToValidate)
            {
                var transactionId = kv.Key;
                var iap = kv.Value;

                OnRealStorePaymentFullyFinished(iap, transactionId, false);
            }

            // The alert appears only when at least one transaction was waiting.
            if (transactionsToValidate.Count > 0)
            {
                NativeAlert.Instance.Show(LocalizationManager.Instance.Get("iap.validation_failed"));
            }
        }

        private void OnValidationSucceeded(IOSIAPValidator.ReceiptType receiptType)
        {
            IOSLogger.Log("iosIAPValidator.ValidateAppReceipt success");

            // Ids are collected and removed after the loop because a Dictionary cannot be modified
            // while it is enumerated.
            var validatedTransactionIds = new List<string>();

            foreach (var kv in transactionsToValidate)
            {
                var transactionId = kv.Key;

                // Transactions the validator still does not accept remain queued for the next
                // check.
                if (iosIAPValidator.IsTransactionValid(transactionId))
                {
                    validatedTransactionIds.Add(transactionId);

                    var iap = kv.Value;

                    // Analytics is sent once per transaction and then dropped.
                    if (purchasesForAnalytics.ContainsKey(transactionId))
                    {
                        purchasesForAnalytics[transactionId](receiptType);
                        purchasesForAnalytics.Remove(transactionId);
                    }

                    FinishValidatedPayment(iap, transactionId, false);
                }
            }

            foreach (var id in validatedTransactionIds)
            {
                transactionsToValidate.Remove(id);
            }
        }

        /// <summary>
        /// Grants the product and raises PurchaseReceived for both local and store purchases. For
        /// local ones it clears the remembered unaffordable product. For store ones it passes to
        /// OnRealStorePaymentFullyFinished with purchased true.
        /// </summary>
        private void FinishValidatedPayment(InApp inApp, string transactionId, bool isLocal)
        {
            IOSLogger.Log(string.Format("StoreService.FinishValidatedPayment {0}, transactionId={1}", inApp.ProductId, transactionId));

            inApp.PurchaseSuccessful();

            PurchaseReceived(inApp.ProductId);

            if (isLocal)
            {
                if (lastRequestedLocalInApp != null)
                {
                    lastRequestedLocalInApp = null;
                }
            }
            else
            {
                OnRealStorePaymentFullyFinished(inApp, transactionId, true);
            }
        }

        private void OnRealStorePaymentFailed(string productId, string transactionId, IStore.StoreError error)
        {
            // On Android a generic store error also shows the validation-failed alert.
            if (Utils.Platform.IsAndroid && error == IStore.StoreError.ErrorOther)
            {
                NativeAlert.Instance.Show(LocalizationManager.Instance.Get("iap.validation_failed"));
            }

            IOSLogger.Log(string.Format("StoreService.OnRealStorePaymentFailed productId={0}, transactionId={1}", productId, transactionId));
			var iap = inApps.FirstOrDefault(i => i.ShopProductId.Equals(productId, StringComparison.Ordinal));
			// Failures for unknown products leave activeRealPayments and the blocker unchanged.
			if (iap == null)
			{
				return;
			}

			OnRealStorePaymentFullyFinished(iap, transactionId, false);
		}

		private void OnRealStorePaymentFullyFinished(InApp iap, string transactionId, bool purchased)
		{
			// After a crash it returns before anything else runs, including removing the id and
			// lifting the blocker.
			if (Game.Instance.IsCrashed)
			{
				return;
			}

            IOSLogger.Log(string.Format("StoreService.OnRealStorePaymentFullyFinished {0} transactionId={1}", iap.ProductId, transactionId));
            var isRealPayment = activeRealPayments.Contains(iap.ProductId);
            if (purchased)
            {
                // A success is counted and the save is requested before the store is told to
                // finalize the payment.
                BoughtIAPCount += 1;
                SaveGame.SaveGameService.Instance.SaveUserData("OnRealStorePaymentFullyFinished, purchased " + iap.ShopProductId);
                Store.FinalizeSuccessfulPayment(iap.ShopProductId, transactionId);

                if (lastRequestedLocalInApp != null)
                {
                    // Retries the remembered local product, which the purchase may have made
                    // affordable. If it is still too expensive, RequestLocalPayment remembers it
                    // again.
                    RequestLocalPayment(lastRequestedLocalInApp.ProductId);
                }
            }
			else
			{
				if (lastRequestedLocalInApp != null)
				{
					lastRequestedLocalInApp = null;
				}
			}

			// Only ids started through RequestPayment count here. Store events for other purchases
			// do not touch the blocker or trigger a sync.
			if (isRealPayment)
			{
				activeRealPayments.Remove(iap.ProductId);

				// Example: with two payments in flight, the first finishing leaves count 1 and the
				// blocker up; the second drops it to 0 and unblocks.
				if (activeRealPayments.Count == 0 && blocker != null)
				{
					blocker.IsBlocked = false;
				}

				SyncManager.Instance.Synchronize();
			}
		}

        private void OnRestorePurchasesFinished()
		{
			if (blocker != null)
			{
				blocker.IsBlocked = false;
			}
		}

		private void OnLocaleLoaded(string locale)
		{
			// The locale reported by the store drives an app version check with localized button
			// and alert text.
			string updateString = LocalizationManager.Instance.Get("gui.btn.updateConfirm");
			string cancelString = LocalizationManager.Instance.Get("gui.btn.updateLater");
			string updateMessage = LocalizationManager.Instance.Get("gui.menu.UpdateAlert.description");
			string updateTitle = LocalizationManager.Instance.Get("gui.menu.UpdateAlert.title");

			ATAppUpdater.CheckVersion(locale, updateString, cancelString, updateMessage, updateTitle);
		}

		public string GetPriceString(ProductId id)
		{
			// Local products are searched first, so an id in both lists returns the local string;
			// an unknown id gives null.
			for (int i = 0; i < localInApps.Count; i++)
			{
				if (localInApps[i].ProductId == id)
				{
					return localInApps[i].PriceString;
				}
			}

			for (int i = 0; i < inApps.Count; i++)
			{
				if (inApps[i].ProductId == id)
				{
					return inApps[i].PriceString;
				}
			}

			return null;
		}

		public float GetPrice(ProductId id)
		{
			// Looks only at store products, so local products and unknown ids give 0.
			for (int i = 0; i < inApps.Count; i++)
			{
				if (inApps[i].ProductId == id)
				{
					return inApps[i].Price;
				}
			}

			return 0.0f;
		}

		private void SetLocalPrice(ProductId id, float price)
		{
			// The lookup result is used unchecked, so an id that is not a local product throws.
			// The display string uses the truncated price, so 149.9 formats as 149.
			InApp localInApp = GetLocalInAppById(id);
			localInApp.Price = price;

			localInApp.PriceString = FxMoneyFormatter.FormatMoney((int)price);
		}

		public InApp GetInAppById(ProductId id)
		{
			return inApps.FirstOrDefault(val => val.ProductId == id);
		}
		
		public InApp GetLocalInAppById(ProductId id)
		{
			return localInApps.FirstOrDefault(val => val.ProductId == id);
		}

	    private void OnBlockRemovedManually()
	    {
	    }

        private IEnumerator CoDoPendingActionsWhenAllowed()
        {
            // Polls once per frame until the conditions hold.
            while (!CanDoPendingActions())
            {
                yield return null;
            }

            IOSLogger.Log("StoreService.CoDoPendingActionsWhenAllowed done waiting");

            var actions = pendingActions;
            // pendingActions is set to null before anything runs, so replayed purchases take the
            // normal path instead of being queued again. A deferred receipt check runs before the
            // queued purchases.
            pendingActions = null;
            if (pendingReceiptCheck)
            {
                IOSLogger.Log("StoreService.CoDoPendingActionsWhenAllowed calling OnBeforeItemPurchasedIos");
                OnBeforeItemPurchasedIos();
                pendingReceiptCheck = false;
            }
            IOSLogger.Log(string.Format("StoreService.CoDoPendingActionsWhenAllowed executing {0} actions", actions.Count));
            foreach (var action in actions)
            {
                action();
            }
        }

        private bool CanDoPendingActions()
        {
            // Requires a successful config load, a sync state of Ok, Failed or Idle, and a login
            // state that is logged out or logged in with a full sync done. Logging in waits; an
            // unknown state throws, which ends the coroutine.
            if (ConfigAndDateLoader.Instance.AllLoadStatus != ConfigAndDateLoader.LoadOperation.Success)
            {
                return false;
            }

            switch (SyncManager.Instance.State)
            {
                case SyncManager.SyncState.Ok:
                case SyncManager.SyncState.Failed:
                case SyncManager.SyncState.Idle:
                    break;
                default:
                    return false;
            }

            var loginProvidersState = SyncManager.Instance.LoginProvidersState;
            switch (loginProvidersState)
            {
                case SyncManager.LoginProviderState.LoggedOut:
                    break;
                case SyncManager.LoginProviderState.LoggingIn:
                    return false;
                case SyncManager.LoginProviderState.LoggedIn:
                    if (!SyncManager.Instance.DidFullSyncAtLeastOnce)
                    {
                        return false;
                    }
                    break;
                default:
                    throw new Exception("unexpected loginProvidersState:" + loginProvidersState);
            }

            return true;
        }
    }
}

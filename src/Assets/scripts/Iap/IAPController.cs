/*
 * Handles in-app purchases through Unity IAP for a fixed list of consumable products, and
 * downloads a JSON config that decides which products are shown, in what order, and what reward
 * each tier gives. Awake stores the instance and calls initialize, which builds the product list,
 * starts store initialization and starts the config download together, so either can finish first.
 * Store callbacks move a private state between Initializing, Ready, Purchasing and Error. A
 * purchase starts only from Ready, and its callback waits in m_callback until OnPurchaseFailed or
 * ProcessPurchase reports the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPController : Singleton, IStoreListener
{
	/// <summary>
	/// Set in Awake; IapProductWithCharity reads superPowerByTiers and hasNetwork through it.
	/// </summary>
	public static IAPController instance = null;

	public delegate void StoreAvailablityChangedDelegate(bool isAvailable);
	/// <summary>
	/// Invoked by the state setter, only when the store switches between Ready and not Ready.
	/// </summary>
	public StoreAvailablityChangedDelegate OnStoreAvailablityChanged;

	public const int NUM_TIERS = 5;
	public const int NUM_CHARITIES = 2;

	//PROD website
	private const string pathUrlPrefix = "https://update.norverex.com";

	/// <summary>
	/// Reward per tier taken from config; tier N reads index N-1, and a missing entry gives 0.
	/// </summary>
	public List<int> superPowerByTiers = new List<int>();
	/// <summary>
	/// Set to true after each download attempt and to false when the default local config had to be
	/// used; isAvailable then stops requiring store availability.
	/// </summary>
	public bool hasNetwork = true;

	private State m_state;
	private UnityEngine.Purchasing.IStoreController m_controller;
	private UnityEngine.Purchasing.IExtensionProvider m_extensions;
	private Action<bool> m_callback;
	private List<IapProductWithCharity> m_iapProductsWithCharity = new List<IapProductWithCharity>();
	/// <summary>
	/// Time of the last finished download; checkIfHasNewVersion compares only its day of the year.
	/// </summary>
	private DateTime m_lastCheckDateTime;
	/// <summary>
	/// Number taken from before the '|' in the last downloaded response and sent back as the r
	/// query parameter on the next request.
	/// </summary>
	private int m_filemtime = 0;
	private const string m_logPrefix = "IAPController ";

	private enum State
	{
		NotInitialized,
		Initializing,
		Ready,
		Purchasing,
		Error
	}

	public bool hasCharity()
	{
		// True if any product that is available now has a charity id above 0.
		return m_iapProductsWithCharity.Any(x => x != null && x.isAvailable() && x.m_charityId > 0);
	}

	public void checkIfHasNewVersion(Action callbackIfConfigHasChanged)
	{
		// Downloads again at most once per calendar day, but on every call while the last attempt
		// had no network.
		if (m_lastCheckDateTime.DayOfYear != DateTime.Now.DayOfYear || !hasNetwork)
		{
			StartCoroutine(downloadPatchFile(callbackIfConfigHasChanged));
		}
	}

	public List<IapProductWithCharity> getOrderedList()
	{
		var result = m_iapProductsWithCharity.Where((x) => (x != null && x.isAvailable())).ToList();
		// Sorts ascending by m_order, so config position wins; filtered lists never include the
		// charity products still at -1 unless config enabled them.
		result.Sort((first, second) => first.m_order - second.m_order);
		
		Debug.Log("IAPcc m_iapProductsWithCharity: " + m_iapProductsWithCharity.Count);
		Debug.Log("IAPcc result: " + result.Count);
		foreach(var kvp in m_iapProductsWithCharity)
		{
			Debug.Log(kvp.ToString());
		}

		return result;
	}

	public bool isStoreAvaliable()
	{
		return state == State.Ready;
	}

	private State state
	{
		get { return m_state; }
		set
		{
			// Example: Ready to Purchasing fires the event with false; Purchasing back to Ready
			// fires it with true; Initializing to Error fires nothing.
			bool oldAvailable = isStoreAvaliable();
			m_state = value;
			bool newAvailable = isStoreAvaliable();
			if (oldAvailable != newAvailable && OnStoreAvailablityChanged != null)
				OnStoreAvailablityChanged(newAvailable);
		}
	}

	public override void Awake()
	{
		base.Awake();
		if (!this.gameObject) return;
		instance = this;
		initialize();
	}

	private void initialize()
	{
		Debug.LogFormat("IAPController initialize");
		// Only the first call continues; any later call logs a warning and returns.
		if (state != State.NotInitialized)
		{
			Debug.LogWarningFormat("IAPController is initializing, but is already in {0} state", state.ToString());
			return;
		}
		state = State.Initializing;

		// Takes the text after the last '.' of the bundle identifier, e.g. "a.b.game" gives
		// "game", which prefixes every product id.
		string appIdUrlPart = ((string)(Application.bundleIdentifier)).Substring(((string)Application.bundleIdentifier).LastIndexOf('.') + 1);
		m_iapProductsWithCharity = new List<IapProductWithCharity>();
		// Builds 15 products, charity 0–2 times tier 1–5, with ids like "gamec1t3"; only charity 0
		// starts enabled, ordered by tier.
		for (int charityId = 0; charityId <= 2; charityId++)
		{
			for(int tier = 1; tier <= 5; tier++)
			{
				m_iapProductsWithCharity.Add(new IapProductWithCharity() { 
					m_charityId = charityId, 
					m_tier = tier, 
					m_id = string.Format("{0}c{1}t{2}", appIdUrlPart, charityId, tier), 
					m_isAvaliableByConfig = charityId == 0,
					m_order = charityId == 0 ? tier : -1 });
				Debug.Log("IAPController product added: " + m_iapProductsWithCharity[m_iapProductsWithCharity.Count - 1].ToString());
			}
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (IapProductWithCharity productWithCharity in m_iapProductsWithCharity)
		{
			builder.AddProduct(productWithCharity.m_id, ProductType.Consumable);
		}
		// Store setup and the config download start together; OnInitialized later fills prices and
		// store availability into these same objects.
		UnityPurchasing.Initialize(this, builder);
		StartCoroutine(downloadPatchFile(null));
	}


	private void processJsonData(string data)
	{

		var jdata = JsonMapper.ToObject<JsonData>(data);
		IJsonWrapper jsonData = null;
		Debug.Log("IAPController process json data");
		if (WRUtil.TryGetJsonData(jdata, "iapProducts", ref jsonData) && jsonData.IsArray)
		{
			int order = 0;
			// Config rows are matched by id to the products built in initialize; rows with no id,
			// or an unknown id, are skipped.
			foreach (JsonData jProduct in jsonData as IList)
			{
				Debug.Log("IAPController process json row: " + jProduct.ToString());
				string id = null;
				if (!WRUtil.TryGetString(jProduct, "id", ref id))
				{
					Debug.Log("IAPController process json id: " + id);
					continue;
				}
				IapProductWithCharity downloadedProduct = m_iapProductsWithCharity.Find(x => x.m_id == id);
				if (downloadedProduct == null)
				{
					Debug.Log("IAPController product null");
					continue;
				}
				Debug.Log("IAPController product not null");
				int enabled = 0;
				// The enabled field overrides availability only when present; a nonzero value
				// enables the product.
				if (WRUtil.TryGetInt(jProduct, "enabled", ref enabled))
				{
					downloadedProduct.m_isAvaliableByConfig = enabled != 0;
				}
				WRUtil.TryGetString(jProduct, "icon", ref downloadedProduct.m_iconName);
				WRUtil.TryGetString(jProduct, "title", ref downloadedProduct.m_title);
				WRUtil.TryGetString(jProduct, "description", ref downloadedProduct.m_description);
				// Order counts only matched rows, starting at 0, so the row order in config
				// becomes the display order; unlisted products keep their old order.
				downloadedProduct.m_order = order++;
			}
		}

		if (WRUtil.TryGetJsonData(jdata, "superPowerByTiers", ref jsonData))
		{
			superPowerByTiers.Clear();
			// The value is turned into text and split on commas; parts that are not integers are
			// dropped, which shifts the later tiers down.
			var rewardList = jsonData.ToString().Split(',');
			foreach(var reward in rewardList)
			{
				int rewardInt = 0;
				if(int.TryParse(reward, out rewardInt))
				{
					superPowerByTiers.Add(rewardInt);
				}
			}
		}

		if (WRUtil.TryGetJsonData(jdata, "moregames", ref jsonData))
		{
			// Reads at most four entries and copies the title, url and icon from each one's
			// android object into the MoreGamesDialog slot with the same index.
			for (int i = 0; i < jsonData.Count && i < 4; ++i)
			{
				var moreGame = ((IList)jsonData)[i] as JsonData;
				IJsonWrapper androidData = null;
				var success = WRUtil.TryGetJsonData(moreGame, "android", ref androidData);
				if (success)
				{
					WRUtil.TryGetString(androidData as JsonData, "title", ref MoreGamesDialog.moregamesonlinedata[i].title);
					WRUtil.TryGetString(androidData as JsonData, "url", ref MoreGamesDialog.moregamesonlinedata[i].url);
					WRUtil.TryGetString(androidData as JsonData, "icon", ref MoreGamesDialog.moregamesonlinedata[i].urlicon);
				}
			}
		}
	}

	private void loadDefaultLocalData()
	{
		string dataAssetName = "Config/IapDefault";
		TextAsset textAsset = Resources.Load<TextAsset>(dataAssetName);

		Debug.Log("IAPcc Loading default iap config: " + textAsset.text);
		processJsonData(textAsset.text);
	}

	private IEnumerator downloadPatchFile(Action callbackIfConfigHasChanged)
	{
		// Query parameters send the bundle id, the app version, the platform and the value of
		// m_filemtime.
		string url = string.Format("{0}?p={1}&v={2}&d={3}&r={4}", pathUrlPrefix, Application.bundleIdentifier, Application.version, Application.platform.ToString(), m_filemtime);
		Debug.LogFormat(url);
		var fileDownloader = new WWW(url);
		yield return fileDownloader;
		m_lastCheckDateTime = DateTime.Now;
		hasNetwork = true;

		// On a network error, or when GameEngine's debugIapNoConnection flag is set, the bundled
		// Config/IapDefault resource is used instead.
		if (!string.IsNullOrEmpty(fileDownloader.error) || GameEngine.instance.debugIapNoConnection)
		{
			Debug.LogWarningFormat("IAPcc IAPController patch download error: {0}, default local data loading started", fileDownloader.error);
			loadDefaultLocalData();
			hasNetwork = false;
			yield break;
		}

		if (string.IsNullOrEmpty(fileDownloader.text))
		{
			Debug.LogErrorFormat("IAPcc IAPController patch download did not get any result");
			loadDefaultLocalData();
			hasNetwork = false;
			yield break;
		}

		Debug.LogFormat("IAPcc IAPController patch downloaded: {0}", fileDownloader.text);

		// The expected response is "number|json"; a response without '|' changes nothing except
		// the check time and hasNetwork.
		int markerPos = fileDownloader.text.IndexOf('|');

		if (markerPos > -1)
		{
			m_filemtime = int.Parse(fileDownloader.text.Substring(0, markerPos));
			string downloadedData = fileDownloader.text.Substring(markerPos + 1);
			Debug.LogFormat("IAPcc IAPController patch parseable data: {0}", downloadedData);
			processJsonData(downloadedData);
		}
	}

	public void purchaseRandomItem()
	{
		var availableIapProductWithCharities = m_iapProductsWithCharity.Where((x) => (x != null && x.isAvailable())).ToList();
		if (availableIapProductWithCharities.Count == 0)
		{
			Debug.LogWarningFormat("IAPController no items to choose random item from!");
			return;
		}
		IapProductWithCharity randomItem = availableIapProductWithCharities[UnityEngine.Random.Range(0, availableIapProductWithCharities.Count)];
		Debug.LogFormat("IAPController purchasing random item {0}", randomItem.m_id);
		purchase(randomItem.m_id, (success) =>
		{
			Debug.LogFormat("IAPController purchasing random item {0} was {1} in callback", randomItem, success ? "successful" : "failure.");
		});
	}

	public void purchase(string productId, Action<bool> callback)
	{
		if (GameEngine.instance.freeIap)
		{
			callback(true);
		}
		else
		{
			// Clearing first means a failure below cannot later fire a callback left from an
			// earlier purchase.
			m_callback = null;
			// Free IAP in GameEngine skips the store and reports success at once.
			if (string.IsNullOrEmpty(productId) || m_controller.products.WithID(productId) == null)
			{
				Debug.LogErrorFormat("IAPController purchase: Invalid product id {0}", productId);
				if (callback != null) callback(false);
				return;
			}

			if (!isStoreAvaliable())
			{
				Debug.LogWarningFormat("IAPController is {0}, cannot purchase {1}", state.ToString(), productId);
				if (callback != null) callback(false);
				return;
			}

			Debug.LogFormat("IAPController purchasing {0}", productId);
			m_callback = callback;
			// Leaving Ready blocks further purchases until OnPurchaseFailed or ProcessPurchase
			// sets the state again.
			state = State.Purchasing;
			m_controller.InitiatePurchase(productId);
		}
	}

	//IStoreListener
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.LogFormat("IAPController OnInitialized");
		// The availability event fires here, before m_controller and m_extensions are assigned.
		state = State.Ready;
		m_controller = controller;
		m_extensions = extensions;

		var availableProducts = string.Join(", ", m_controller.products.all.Where((x) => x.availableToPurchase).Select((x) => x.definition.id).ToArray());
		var queriedProductCount = m_controller.products.all.Count(x => x.availableToPurchase);
		Debug.LogFormat("IAPController found products [{0}], {1} of {2} queried.", availableProducts ?? "null", queriedProductCount, m_iapProductsWithCharity.Count);

		foreach (Product product in m_controller.products.all)
		{
			var goGridItem = m_iapProductsWithCharity.Find(x => x != null && x.m_id == product.definition.id);
			if (goGridItem != null && product != null)
			{
				// Title and description come from the store only when empty, so values already set
				// from config are kept.
				if (string.IsNullOrEmpty(goGridItem.m_title)) goGridItem.m_title = product.metadata.localizedTitle;
				if (string.IsNullOrEmpty(goGridItem.m_description)) goGridItem.m_description = product.metadata.localizedDescription;
				goGridItem.m_priceNumber = (float)product.metadata.localizedPrice;
				goGridItem.m_priceCurrency = product.metadata.isoCurrencyCode;
				goGridItem.m_priceString = product.metadata.localizedPriceString;
				// Together with the config flag, this decides isAvailable while the network is up.
				goGridItem.m_isAvailableAtIap = product.availableToPurchase;
			}
			else
			{
				Debug.LogWarningFormat("IAPController product {0} is unknown to us!", product.definition.id);
			}
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogErrorFormat("IAPController OnInitializeFailed {0}", error.ToString());
		state = State.Error;
	}

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		Debug.LogErrorFormat("IAPController OnPurchaseFailed {0}: {1}", i.definition.id, p.ToString());

		//Store is broken if purchasing is unavailable or the signature is invalid, otherwise ready again
		if (p == PurchaseFailureReason.PurchasingUnavailable ||
		    p == PurchaseFailureReason.SignatureInvalid)
			state = State.Error;
		else
			state = State.Ready;

		// The stored callback is not cleared here.
		if (m_callback != null)
			m_callback(false);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		Debug.LogFormat("IAPController ProcessPurchase {0}, {1} receipt", e.purchasedProduct.definition.id, e.purchasedProduct.hasReceipt ? "has" : "does not have");

		// The state is read before it is reset to Ready, so the check below can tell whether this
		// app started the purchase.
		var stateCopy = state;
		state = State.Ready;

		bool validPurchase = true;

		// Receipts are checked locally against the GooglePlayTangle and AppleTangle data and the
		// bundle identifier; a bad receipt throws IAPSecurityException.
		var crossPlatformValidator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
		// On Google Play, result has a single product ID.
		// On Apple stores, receipts contain multiple products.
		try
		{
			var result = crossPlatformValidator.Validate(e.purchasedProduct.receipt);
			Debug.Log("IAPController Receipt is valid. Contents:");
			foreach (IPurchaseReceipt productReceipt in result)
			{
				Debug.Log(m_logPrefix + productReceipt.productID);
				Debug.Log(m_logPrefix + productReceipt.purchaseDate);
				Debug.Log(m_logPrefix + productReceipt.transactionID);
			}

			// The receipt has to contain the purchased product's id; otherwise the purchase is not
			// valid.
			if (!result.Any(x => x != null && x.productID == e.purchasedProduct.definition.id))
			{
				Debug.LogWarningFormat("IAPController Got a receipt with {0} items, but it did not have the id we purchased.", result.Length);
				validPurchase = false;
			}

			foreach (IPurchaseReceipt productReceipt in result)
			{
				Debug.Log(m_logPrefix + productReceipt.productID);
				Debug.Log(m_logPrefix + productReceipt.purchaseDate);
				Debug.Log(m_logPrefix + productReceipt.transactionID);

				GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
				if (null != google)
				{
					Debug.Log(m_logPrefix + google.transactionID);
					Debug.Log(m_logPrefix + google.purchaseState);
					Debug.Log(m_logPrefix + google.purchaseToken);
				}

				AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
				if (null != apple)
				{
					// For Apple receipts, any entry with a quantity other than 1 makes the
					// purchase invalid.
					if (apple.quantity != 1) validPurchase = false;

					Debug.Log(m_logPrefix + apple.originalTransactionIdentifier);
					Debug.Log(m_logPrefix + apple.subscriptionExpirationDate);
					Debug.Log(m_logPrefix + apple.cancellationDate);
					Debug.Log(m_logPrefix + apple.quantity);
				}
			}
		}
		catch (IAPSecurityException)
		{
			Debug.LogWarningFormat("IAPController Invalid receipt, not unlocking content");
			validPurchase = false;
		}

		// A purchase that arrives while the state was not Purchasing is never treated as valid.
		if (stateCopy != State.Purchasing)
		{
			validPurchase = false;
			Debug.LogWarningFormat("IAPController purchase was in progress without state set to purchasing! Instead {0}", stateCopy.ToString());
		}

		if (m_callback != null)
			m_callback(validPurchase);
		
		// Only valid purchases are reported to TrackingController, with the price, the currency,
		// the product id and the raw receipt.
		if(validPurchase)
		{
			string diamon_currency = null;
			BuyIAPParams pm = new BuyIAPParams();
			pm.Real_amount = e.purchasedProduct.metadata.localizedPrice;
			pm.Real_currency = e.purchasedProduct.metadata.isoCurrencyCode;
			pm.Item_name = (e.purchasedProduct.definition.id);
			string purchaseInfo = e.purchasedProduct.receipt;

			TrackingController.instance.BuyIAP(pm, purchaseInfo, diamon_currency);
		}

		// Complete tells Unity IAP that the transaction is finished, even when the purchase was
		// judged invalid above.
		return PurchaseProcessingResult.Complete;
	}

}

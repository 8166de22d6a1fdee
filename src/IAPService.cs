/*
 * Loads the product catalogue from a tab-separated resource and runs Unity IAP store purchases
 * through one static UnityIAPs store listener that outlives any single IAPService. Each IAPService
 * exposes reactive properties, and the listener writes results into whichever service it was last
 * given. The store is set up once, on the first time the internet connection is reported as
 * available. A purchase fires IAPStarted, then either IAPNotCompleted, or IAPValidated (when the
 * receipt checks out) followed by IAPCompleted.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Zenject;

public class IAPService
{
    [Inject] ConnectivityService connectivityService;
    [Inject(Id = "Root")] GameObject root;
    [Inject] GameSettings settings;

    public ReactiveProperty<IAPStarted> IAPStarted = Observable.Never<IAPStarted>().ToReactiveProperty();
    public ReactiveProperty<IAPNotCompleted> IAPNotCompleted = Observable.Never<IAPNotCompleted>().ToReactiveProperty();
    public ReactiveProperty<IAPTransactionState> IAPCompleted = Observable.Never<IAPTransactionState>().ToReactiveProperty();
    public ReactiveProperty<IAPTransactionState> IAPValidated = Observable.Never<IAPTransactionState>().ToReactiveProperty();
    public ReactiveProperty<bool> ProductDataFetched = Observable.Never<bool>().ToReactiveProperty();
    public ReactiveProperty<bool> PurchaseInProgress = Observable.Never<bool>().ToReactiveProperty();
	public IAPItem CurrentlyActiveIAP;

	/// <summary>
	/// Static, so every later IAPService reuses the store connection made by the first one.
	/// </summary>
	static UnityIAPs Instance;
	public static Dictionary<string, IAPItem> Items = new Dictionary<string, IAPItem>();

	public static Dictionary<string, IAPItem> parseIAPs()
	{
		// Skips the header row and reads column 1 as the product ID, 2 as the type, 3 as the name,
		// 4 as the main reward, 5 to 8 as extra rewards and 9 as the sale flag; blank extras fall
		// back to the default reward string and a blank sale flag to false.
		return TSVParser.parser.parseResource("iap")
						.Skip(1)
						.Select(line =>
						{
							string id = line[1];
							IAPType iapType = IAPItem.toIAPType(line[2]);
							string name = line[3];
							Reward r = Reward.parseReward(line[4]);
							Reward[] e = new Reward[]
							{
								Reward.parseReward(line.asString(5, _=>"noneX1")),
								Reward.parseReward(line.asString(6, _=>"noneX1")),
								Reward.parseReward(line.asString(7, _=>"noneX1")),
								Reward.parseReward(line.asString(8, _=>"noneX1")),
							};
							List<Reward> extras = new List<Reward>(e);
							bool onSale = line.asBool(9, _ => false);

							// ToDictionary throws if two rows share a product ID.
							return new IAPItem(id, iapType, name, r, extras, onSale);
						})
						.ToList()
						.ToDictionary(t => t.ProductID, t => t);
	}


    [Inject]
    public void Init()
    {
        // If the store is already set up, this service takes over as the listener's target and
        // copies its fetched flag instead of starting a second setup.
        if (Instance != null)
        {
            Instance.ReportTo(this);
            ProductDataFetched.Value = Instance.DataFetched;
            return;
        }

        if (settings.DebugBuild)
        {
            Debuggable.debug(this, "Initialising IAPService.");
        }

        Items = parseIAPs();

        // Only the first true value starts setup; the subscription is tied to the root object's
        // lifetime.
        connectivityService.InternetConnectionAvailable
                           .Where(avail => avail)
                           .Take(1)
                           .Subscribe(_ => InitIAPs())
                           .AddTo(root);
    }

    void InitIAPs()
    {
        if (settings.DebugBuild)
        {
            Debuggable.debug(this, "IAPService: Preparing to fetch store data.");
        }

        Instance = new UnityIAPs(this, Items);
    }

	public void BuyIAP(IAPItem item, string placement)
	{
		if(settings.DebugBuild)
		{
			Debuggable.debug(this, "BuyIAP: "+item.ProductID+" placement "+placement);
		}

		// IAPStarted is always published, even when the purchase cannot start.
		IAPStarted.Value = new IAPStarted(item, placement);
		if (Instance != null && Instance.StoreController != null)
		{
			// OnPurchaseFailed reports against this item, not the product the store returns, so it
			// must be set before the purchase starts.
			CurrentlyActiveIAP = item;
			PurchaseInProgress.SetValueAndForceNotify(true);
			Instance.StoreController.InitiatePurchase(item.ProductID);
		}
		else
		{
			IAPNotCompleted.Value = new IAPNotCompleted(item, "Failed", "UnityIAPs not initialized.");
		}
	}

	public void RestorePurchases()
	{
		if (Instance != null && Instance.StoreController != null)
		{
			Instance.RestorePurchases();
		}
	}
	
}

/// <summary>
/// Implements the Unity IAP store listener, passing store callbacks on to the current IAPService.
/// </summary>
public class UnityIAPs : IStoreListener
{
	public IStoreController StoreController;
	public IAppleExtensions AppleExtensions;
	public bool DataFetched;

	IAPService IAPs;

	public const string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    public UnityIAPs(IAPService listener, Dictionary<string, IAPItem> itms)
    {
        IAPs = listener;
        StandardPurchasingModule module = StandardPurchasingModule.Instance();
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);

        foreach (var iap in itms)
        {
            // Every type other than consumable is registered as NonConsumable.
            builder.AddProduct(iap.Key, iap.Value.IAPType != IAPType.consumable ? ProductType.NonConsumable : ProductType.Consumable);
        }

        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(GooglePlayPublicKey);

        UnityPurchasing.Initialize(this, builder);
    }

    public void ReportTo(IAPService iaps)
    {
        IAPs = iaps;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        StoreController = controller;
        AppleExtensions = extensions.GetExtension<IAppleExtensions>();

        AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

        // Store metadata is attached only to catalogue items whose store-specific ID matches and
        // that the store offers for sale; other items keep a null StoreProduct.
        foreach (var p in controller.products.all)
        {
            if (IAPService.Items.ContainsKey(p.definition.storeSpecificId) && p.availableToPurchase)
            {
                IAPService.Items[p.definition.storeSpecificId].StoreProduct = p.metadata;
            }
        }
		IAPs.ProductDataFetched.Value = true;
		DataFetched = true;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {

    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        try
        {
            bool validPurchase = false;
            // Checks the receipt locally against the Google Play and Apple tangle data and the app
            // identifier; an invalid receipt throws and is logged below.
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
            var result = validator.Validate(e.purchasedProduct.receipt);
            for (int i = 0; i < result.Count(); i++)
            {
                var productReceipt = result[i];
                if (productReceipt.productID == e.purchasedProduct.definition.storeSpecificId && IAPService.Items.ContainsKey(productReceipt.productID))
                {
                    validPurchase = true;
                }
            }

            // IAPValidated fires only if some receipt entry names this product and the product is
            // in the catalogue.
            if (validPurchase && IAPService.Items.TryGetValue(e.purchasedProduct.definition.storeSpecificId, out IAPItem itm))
            {
                IAPs.IAPValidated.Value = new IAPTransactionState
                {
                    Item = itm,
                    Product = e.purchasedProduct,
                    ReceiptRawData = e.purchasedProduct.receipt
                };
            }
        }
        catch (Exception iape)
        {
            Debuggable.debug(this, "Invalid receipt - " + iape.Message);
        }

        // Runs whether or not validation passed, so IAPCompleted fires for every catalogue product
        // and listeners must use IAPValidated to tell verified purchases apart.
        try
        {
			IAPs.PurchaseInProgress.SetValueAndForceNotify(false);

            if (IAPService.Items.TryGetValue(e.purchasedProduct.definition.storeSpecificId, out IAPItem itm))
            {
                IAPs.IAPCompleted.Value = new IAPTransactionState
                {
                    Item = itm,
                    Product = e.purchasedProduct
                };
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("IAPService Exception: " + ex.Message);
        }

        // Complete tells the store the transaction is finished, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        IAPs.PurchaseInProgress.SetValueAndForceNotify(false);
        // A user cancel is reported as "Cancelled"; every other reason is reported as "Failed",
        // with the reason name as the error.
        if (p == PurchaseFailureReason.UserCancelled)
        {
            IAPs.IAPNotCompleted.Value = new IAPNotCompleted(IAPs.CurrentlyActiveIAP, "Cancelled", p.ToString());
        }
        else
        {
            IAPs.IAPNotCompleted.Value = new IAPNotCompleted(IAPs.CurrentlyActiveIAP, "Failed", p.ToString());
        }
    }

    void OnDeferred(Product item)
    {
        Debuggable.debug(this, "Purchase deferred: " + item.definition.id);
    }

	void OnTransactionsRestored(bool success)
	{
		Debuggable.debug(this, "Transactions restored.");
	}

	public void RestorePurchases()
	{
		// Uses the Apple extension, which is only set once OnInitialized has run.
		AppleExtensions.RestoreTransactions(OnTransactionsRestored);
	}
}

public class IAPNotCompleted
{
    public IAPItem Item;
    public string Status;
    public string Error;

    public IAPNotCompleted(IAPItem itm, string s, string e)
    {
        this.Item = itm;
        this.Status = s;
        this.Error = e;
    }

    public Dictionary<string, string> asDictionary()
    {
        var dict = new Dictionary<string, string>();

        try
        {
            // Null or empty values become the text "null"; a null Item throws before any entry is
            // added, leaving only the Error entry.
            dict.Add("ProductID", !string.IsNullOrEmpty(Item.ProductID) ? Item.ProductID : "null");
            dict.Add("Status", !string.IsNullOrEmpty(Status) ? Status : "null");
            dict.Add("Error", !string.IsNullOrEmpty(Error) ? Error : "null");
        }
        catch (Exception e)
        {
            dict.Add("Error", e.Message);
        }

        return dict;
    }
}

public class IAPStarted
{
    public IAPItem Item;
    public string Placement;

    public IAPStarted(IAPItem itm, string p)
    {
        this.Item = itm;
        this.Placement = p;
    }

    public Dictionary<string, string> asDictionary()
    {
        var dict = new Dictionary<string, string>();

        try
        {
            // A null Item leaves only an Error entry; a null Placement is stored as is.
            dict.Add("ProductID", Item.ProductID);
            dict.Add("Placement", Placement);
        }
        catch (Exception e)
        {
            dict.Add("Error", e.Message);
        }

        return dict;
    }
}

public class IAPItem
{
    public IAPType IAPType;
    public Reward Reward;
    public List<Reward> ExtraRewards;
    public bool OnSale;
	
    public string ProductID, Name;
    public ProductMetadata StoreProduct;

    public IAPItem(string id, IAPType iapType, string name, Reward reward, List<Reward> extras = null, bool onSale = false)
    {
        this.ProductID = id;
        this.IAPType = iapType;
        this.Name = name;
        this.Reward = reward;
        this.ExtraRewards = extras;
        this.OnSale = onSale;
    }

    public Dictionary<string, string> asDictionary()
    {
		var dict = new Dictionary<string, string>();

		try
		{
			// Cuts the title before the space that comes ahead of "("; for example "Gem Pack
			// (Game)" has "(" at 9, so the title is "Gem Pack". With no "(", or "(" at the start,
			// the whole title is kept.
			int index = this.StoreProduct.localizedTitle.IndexOf("(") - 1;
			if (index < 0)
			{
				index = this.StoreProduct.localizedTitle.Length;
			}

			string title = this.StoreProduct.localizedTitle.Substring(0, index);

            dict.Add("Title", title);
			dict.Add("Description", this.StoreProduct.localizedDescription);
			dict.Add("Price", this.StoreProduct.localizedPriceString);
		}
		catch (Exception e)
		{
			// A null StoreProduct lands here, so items the store never matched yield only an Error
			// entry.
			dict.Add("Error", e.Message);
		}

		return dict;
    }

    public static IAPType toIAPType(string raw)
    {
        // Parsing is case-sensitive and throws on a name that is not an IAPType member.
        return (IAPType)Enum.Parse(typeof(IAPType),raw);
    }

}

/*
 * Supplies the Soomla store with one coin currency and six coin packs, polls for market prices
 * until they arrive, starts purchases and credits coins when the market confirms one.
 * GetCurrencyPacks fills the packs list that both BuyCash and onMarketPurchase search, so store
 * initialization in Start must run before either is used. A purchase shows a loading object until
 * the purchase or cancellation event clears the waiting flag, or for at most five seconds.
 * Credited coins come from the amount last computed by the matching purchase button, not from the
 * pack definition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Soomla.Store;

/// <summary>Soomla Store initialization; definitions for coins and coin packs.</summary>
public class SoomlaStoreDefs : MonoBehaviour, IStoreAssets {
    /// <summary>The virtual currency's ID.</summary>
    public const string CurrencyId = "coin";
    /// <summary>The format string for all virtual currency pack IDs.</summary>
    public const string MarketProductIdFormat = "com.lordalia.slots.{0}";
    /// <summary>The prices of the virtual currency packs. They have to match indexes in the SlotsChampion.Version.CoinAmounts array.</summary>
    public static readonly int[] CoinPrices = new int[] { 199, 299, 499, 999, 1999, 4998 };

    /// <summary>We will "show" this GameObject when we are waiting for an in-app purchase.</summary>
    public GameObject ShowWhileLoadingIAP;

    /// <summary>
    /// Static, so the store is initialized only once even if this component starts again; the event
    /// handlers are still added on every Start.
    /// </summary>
    private static bool isInit = false;
    private bool gotRealData;
    private float refreshTimeout;
    private bool isWaitingForPurch;
    /// <summary>
    /// Retry delays double up to a 20-second cap: 1, 2, 4, 8, 16, 20, 20 seconds.
    /// </summary>
    private float lastRefreshTimeout = 0.5f;
    private List<VirtualCurrencyPack> packs = new List<VirtualCurrencyPack>();

    private void Start() {
        if (!isInit) // dont want to init android platform during tests.
            SoomlaStore.Initialize(this);
        isInit = true;

        StoreEvents.OnMarketPurchase += onMarketPurchase;

        StoreEvents.OnMarketPurchaseCancelled += (pvi) => { isWaitingForPurch = false; };
    }

    /// <summary>Every so often, send a request to the Google Play Service for the latest pricing information.</summary>
    private void Update() {
        // The compound assignment counts the delay down only while the store is ready and prices
        // are still missing.
        if (!SoomlaStore.Initialized || gotRealData || (refreshTimeout -= Time.deltaTime) > 0) return;

        // Get the 1st pack. We need to get to the metadata for Google play.
        var packId = "coin_1";
        var item = StoreInfo.GetItemByItemId(packId) as PurchasableVirtualItem;
        var purchType = item.PurchaseType as PurchaseWithMarket; // ok to throw exception!

        // Check if we got the data already.
        var fancyPrice = purchType.MarketItem.MarketPriceAndCurrency;

        if (string.IsNullOrEmpty(fancyPrice)) { // keep trying until we do
            refreshTimeout = Mathf.Min(2*lastRefreshTimeout, 20);
            lastRefreshTimeout = refreshTimeout;
            SoomlaStore.RefreshMarketItemsDetails();
        } else {
            gotRealData = true;
        }
    }

#region Implementation of OnMarketPurchase and related
    /// <summary>Packs are defined in this class via the GetCurrencyPacks() function.</summary>
    public void BuyCash(int packId) {
        bool found = false;
        // A pack is matched by its CurrencyAmount, which buildCurrencyPack sets to the pack id, so
        // packId 3 finds the third pack.
        for (int i=0; i<packs.Count && !found; i++) { // look for the pack in the loaded data
            if (found = packs[i].CurrencyAmount == packId) {
                try {
                    // The payload is made unique per purchase from the current UTC tick count.
                    packs[i].Buy("purch" + DateTime.UtcNow.Ticks);
                    StartCoroutine(showLoadingIndicator());
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
        if (!found) { // This is unexpected
            throw new UnityException("Couldn't find requested pack " + packId + ". packs=" + PrintLists.Print(packs));
        }
    }

    private IEnumerator showLoadingIndicator() {
        // Only one indicator runs at a time; a purchase started while waiting leaves the first
        // timeout in charge.
        if (isWaitingForPurch) { yield break; }

        isWaitingForPurch = true;
        
        ShowWhileLoadingIAP.SetActive(true);
        
        float showLoadingIndicatorTimeout = 5f;
        while (showLoadingIndicatorTimeout > 0 &&
            isWaitingForPurch) // onMarketPurchase would be called in here...
        {
            yield return null;
            showLoadingIndicatorTimeout -= Time.deltaTime;
        }
        ShowWhileLoadingIAP.SetActive(false);
        isWaitingForPurch = false; // in case user cancelled.
    }
    
    /// <summary>When the phone confirms a purchase, this gets called via the function registered in Start()</summary>
    /// <param name="pvi">Contains the IapItemId (our com.lordalia.slots.X ID) so we can give them the correct amount.</param>
    /// <param name="payload">If we had called pvi.Buy(payload), we'd get those same characters back here.</param>
    /// <param name="extra">Various additional data.</param>
    private void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra) {
        foreach (var pvalue in packs) {
            if (pvalue.ItemId == pvi.ItemId) {
                // Looked up by pack id in the map BuyCashButton fills; it throws
                // KeyNotFoundException if that button has never updated.
                var purchasedAmount = BuyCashButton.CoinsForPurchaseId[pvalue.CurrencyAmount];
    
                SaveDataMgr.Inst.PlayerState.Balance += purchasedAmount;             
                SaveDataMgr.Inst.PlayerState.TotalWinnings += purchasedAmount;
                SaveDataMgr.Inst.PlayerState.State = PlayerDataStates.BoughtBonus;
                // Besides the balance, the purchase also counts as winnings, sets the player's
                // state and starts a win streak with the argument 100.
                SaveDataMgr.Inst.PlayerState.StartWinStreak(100);
                isWaitingForPurch = false; // safe to call like twenty times.
                return;
            }
        }
        throw new UnityException("User purchase couldnt be matched to an existing Currency Pack. purchItem=" + pvi + ", packs=" + packs);
    }
#endregion

    /// <summary>Build one of the 6 IAP packs in this game for a given amount of virtual gold (it scales).</summary>
    /// <param name="id">MUST AUTO INCREMENT. Google Play requires this? An identifier I guess.</param>
    /// <param name="priceInCents">Since 100 cents = $1</param>
    private VirtualCurrencyPack buildCurrencyPack(int id, int priceInCents) {
        // Id 3 at 499 cents becomes item coin_3 and a market product named from the format string,
        // priced at 4.99.
        return new VirtualCurrencyPack("Coins", string.Empty, "coin_" + id, id, CurrencyId, new PurchaseWithMarket(string.Format(MarketProductIdFormat, id), priceInCents/100.0));
    }

#region Implementation of IStoreAssets required to create Soomla Store
    public VirtualCategory[] GetCategories() { return new VirtualCategory[] { }; }
    public VirtualCurrency[] GetCurrencies() { return new VirtualCurrency[] { new Soomla.Store.VirtualCurrency("Coin", string.Empty, CurrencyId) }; }
    public VirtualCurrencyPack[] GetCurrencyPacks() {
        // Appends to the shared packs list, giving ids 1 to 6 in the order of CoinPrices.
        for (int i=0; i<CoinPrices.Length; i++) {
            packs.Add(buildCurrencyPack(i+1, CoinPrices[i]));
        }
        return packs.ToArray();
    }
    public VirtualGood[] GetGoods() { return new VirtualGood[] { }; }
    public int GetVersion() { return 0; }
#endregion
}

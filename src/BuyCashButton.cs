/*
 * Keeps one store button's coin amount, bonus percentage, total and real-money price up to date
 * every frame. It records the total in a static map keyed by the button's id, so the purchase
 * handler can later credit exactly the shown amount. Amounts come from the lobby screen when one
 * exists. The price is read from the Soomla store catalog once the store is initialized, then
 * again only after 100 more frames.
 */
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Individual purchase buttons for the big-bucks page</summary>
public class BuyCashButton : MonoBehaviour {
    public int IapIdNumber;
    public string SoomlaItemId { get { return "coin_" + this.IapIdNumber; } }
    public string IapItemId { get { return string.Format(SoomlaStoreDefs.MarketProductIdFormat, this.IapIdNumber); } }
    public long CoinAmount; // When I first made this object I didn't realize how larger amounts of numbers were making it's way into the app. Ahhhh!
    public int PercentageBonus;
    /// <summary>
    /// Written by every button's Update and read by SoomlaStoreDefs.onMarketPurchase, so a pack is
    /// credited with whatever its button last computed.
    /// </summary>
    public static readonly System.Collections.Generic.Dictionary<int, BigInteger> CoinsForPurchaseId = new System.Collections.Generic.Dictionary<int, BigInteger>();

    public Text InitialAmount, BonusPercent, TotalAmount, RealmoneyPrice;

    private void Start() {
        Update();
        // Start's own Update call may already have set the delay to 100; zeroing it makes the next
        // frame look the price up again.
        framedelay = 0;
    }

    private int framedelay;

	private void Update() {
		// Get amounts from lobby iap increase function, i.e. most recent calcualted win and possibly additional purchase or promotional bonuses.
    	if (LobbyScreen.Inst != null) {
            double tierBonus;
            double additionalBonus;
            double playerMultiple;
    		// The lobby function gets the id minus one, so button 1 asks for index 0.
    		LobbyScreen.Inst.GetBuyChipsAmount(this.IapIdNumber-1, out this.CoinAmount, out playerMultiple, out tierBonus, out additionalBonus);

            // Display.
            this.PercentageBonus = Mathf.RoundToInt((float)(tierBonus * (1 + additionalBonus) * 100));
            this.CoinAmount = (long)(this.CoinAmount * playerMultiple);
	    }

	    // Calculate total amount it'll give you.	
	    BigInteger initialAmount = this.CoinAmount;
	    // Integer arithmetic: 1000 coins at a 25% bonus gives 1000 + 25000 / 100 = 1250.
	    var totalAmount = initialAmount + initialAmount * PercentageBonus / 100;
        CoinsForPurchaseId[this.IapIdNumber] = totalAmount;

		this.InitialAmount.text = CashDisplay.FormatCash(initialAmount, false);
		this.BonusPercent.text = "+" + PercentageBonus + "%";
		this.TotalAmount.text = CashDisplay.FormatCash(totalAmount, false);

		// If we don't know the price yet, get it.	
		if(!SoomlaStore.Initialized || --this.framedelay > 0) {
			return;
		}
		if (!SoomlaStore.Initialized)
	        Debug.Log("Not init!");
	    this.framedelay = 100;
		var item = StoreInfo.GetItemByItemId(this.SoomlaItemId) as PurchasableVirtualItem;
	    var purchType = item.PurchaseType as PurchaseWithMarket;
	    string fancyPrice = purchType.MarketItem.MarketPriceAndCurrency;
        if (string.IsNullOrEmpty(fancyPrice)) // if the currency symbol was not returned, add it manually
			fancyPrice = "$" + purchType.MarketItem.Price.ToString("0.00");
		RealmoneyPrice.text = fancyPrice;
	}
}

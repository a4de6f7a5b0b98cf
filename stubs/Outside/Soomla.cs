// Stand-in for the Soomla Store plug-in (billing, not rebuilt). It initializes from the game's
// IStoreAssets and looks items up by id; there are no market prices, and every purchase answers unpaid
// (cancelled) a moment later. Only a test's own call to StoreEvents.RaiseMarketPurchase completes one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public abstract class VirtualItem
    {
        public string Name, Description, ItemId;
        protected VirtualItem(string name, string description, string itemId) { Name = name; Description = description; ItemId = itemId; }
        public override string ToString() { return GetType().Name + "(" + ItemId + ")"; }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
    }

    /// <summary>
    /// Empty here, where Soomla's category carries a name and the item ids of its goods.
    /// </summary>
    public class VirtualCategory { }

    public class MarketItem
    {
        public string ProductId;
        public double Price;
        /// <summary>Filled from the market's details; this stand-in has no market, so it stays empty.</summary>
        public string MarketPriceAndCurrency = "";
        public MarketItem(string productId, double price) { ProductId = productId; Price = price; }
    }

    public abstract class PurchaseType { public PurchasableVirtualItem AssociatedItem; }

    public class PurchaseWithMarket : PurchaseType
    {
        public MarketItem MarketItem;
        public PurchaseWithMarket(string productId, double price) { MarketItem = new MarketItem(productId, price); }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType;
        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
        {
            PurchaseType = purchaseType;
            if (purchaseType != null) purchaseType.AssociatedItem = this;
        }
        /// <summary>Starts a market purchase; the store answers unpaid.</summary>
        public void Buy(string payload)
        {
            // Every item is bought through the market here, where Soomla's Buy hands off to the
            // item's PurchaseType, which for a virtual-currency price takes from the balance.
            if (!SoomlaStore.Initialized) throw new InvalidOperationException("SoomlaStore is not initialized.");
            Debug.Log("[store] purchase started " + ItemId + " payload=" + payload);
            StoreEvents.PurchasesStarted.Add(ItemId);
            EngineHost.Later(0.5f, () =>
            {
                Debug.Log("[store] purchase of " + ItemId + " cancelled (unpaid)");
                StoreEvents.OnMarketPurchaseCancelled?.Invoke(this);
            });
        }
    }

    public class VirtualGood : PurchasableVirtualItem
    {
        public VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public int CurrencyAmount;
        public string CurrencyItemId;
        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
        }
    }

    public static class StoreEvents
    {
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
        public static readonly List<string> PurchasesStarted = new List<string>();
        /// <summary>For tests only: the market reports a completed, paid purchase.</summary>
        public static void RaiseMarketPurchase(PurchasableVirtualItem item, string payload)
        {
            // Only the event fires, with no balance or inventory change and empty extras, where
            // Soomla gives the item to the player and passes the market's purchase details.
            OnMarketPurchase?.Invoke(item, payload, new Dictionary<string, string>());
        }
        public static void Reset() { OnMarketPurchase = null; OnMarketPurchaseCancelled = null; PurchasesStarted.Clear(); }
    }

    public static class StoreInfo
    {
        internal static readonly Dictionary<string, VirtualItem> items = new Dictionary<string, VirtualItem>();
        public static VirtualItem GetItemByItemId(string itemId)
        {
            VirtualItem v;
            // An unknown id throws KeyNotFoundException here, where Soomla throws its own
            // VirtualItemNotFoundException.
            if (!items.TryGetValue(itemId, out v)) throw new KeyNotFoundException("VirtualItemNotFoundException: " + itemId);
            return v;
        }
    }

    public static class SoomlaStore
    {
        public static bool Initialized { get; private set; }
        public static bool Initialize(IStoreAssets assets)
        {
            StoreInfo.items.Clear();
            foreach (var c in assets.GetCurrencies()) StoreInfo.items[c.ItemId] = c;
            foreach (var g in assets.GetGoods()) StoreInfo.items[g.ItemId] = g;
            foreach (var p in assets.GetCurrencyPacks()) StoreInfo.items[p.ItemId] = p;
            Initialized = true;
            Debug.Log("[store] initialized with " + StoreInfo.items.Count + " items");
            return true;
        }
        /// <summary>No market is reached, so prices stay unknown.</summary>
        public static void RefreshMarketItemsDetails() { }
        public static void Reset() { Initialized = false; StoreInfo.items.Clear(); }
    }
}

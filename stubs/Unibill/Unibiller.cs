// Stand-in for the Unibill store plugin (Unibiller, PurchasableItem, PurchaseEvent, PurchaseType),
// written from the game's calls. It knows the game's products; there is no store to pay in, so a
// purchase answers cancelled unless a test has marked that product paid.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PurchaseType
{
    Consumable,
    NonConsumable
}

public class PurchasableItem
{
    internal PurchasableItem(string id, PurchaseType type, string title, string description, string price)
    {
        Id = id;
        PurchaseType = type;
        localizedTitle = title;
        this.description = description;
        localizedDescription = description;
        localizedPriceString = price;
    }

    public string Id { get; private set; }
    public PurchaseType PurchaseType { get; private set; }
    public string description { get; private set; }
    public string localizedTitle { get; private set; }
    public string localizedDescription { get; private set; }
    public string localizedPriceString { get; private set; }
}

public class PurchaseEvent
{
    internal PurchaseEvent(PurchasableItem item, string receipt)
    {
        PurchasedItem = item;
        Receipt = receipt;
    }

    public PurchasableItem PurchasedItem { get; private set; }
    public string Receipt { get; private set; }
}

public static class Unibiller
{
    static readonly Dictionary<string, PurchasableItem> s_items = new Dictionary<string, PurchasableItem>();
    static readonly Dictionary<string, string> s_paid = new Dictionary<string, string>();

    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchasableItem> onPurchaseCancelled;

    static Unibiller()
    {
        foreach (string fairy in new[] { "Bloom", "Stella", "Flora", "Musa", "Tecna" })
            Add("com.alnero.abyss." + fairy.ToLowerInvariant(), PurchaseType.NonConsumable, fairy + " (Fairy)", "Unlocks " + fairy, "$1.99");
        Add("com.alnero.abyss.fairypack", PurchaseType.NonConsumable, "Fairy Pack (Fairies)", "Unlocks every fairy", "$4.99");
        Add("com.alnero.abyss.tritannus_unlock", PurchaseType.NonConsumable, "Boss Unlock (Boss)", "Unlocks the boss battle", "$2.99");
        Add("com.alnero.abyss.tritannus_token", PurchaseType.Consumable, "Boss Tokens (Boss)", "Refills the boss tokens", "$0.99");
        Add("com.alnero.abysslite.unlock", PurchaseType.NonConsumable, "Full Version (Unlock)", "Unlocks the full game", "$2.99");
        Add("com.alnero.abyss.gems_small", PurchaseType.Consumable, "Small Gem Pack (Gems)", "1,000 gems", "$0.99");
        Add("com.alnero.abyss.gems_medium", PurchaseType.Consumable, "Medium Gem Pack (Gems)", "5,500 gems", "$4.99");
        Add("com.alnero.abyss.gems_large", PurchaseType.Consumable, "Large Gem Pack (Gems)", "12,000 gems", "$9.99");
    }

    static void Add(string id, PurchaseType type, string title, string description, string price)
    {
        s_items[id] = new PurchasableItem(id, type, title, description, price);
    }

    public static PurchasableItem GetPurchasableItemById(string id)
    {
        PurchasableItem item;
        return id != null && s_items.TryGetValue(id, out item) ? item : null;
    }

    public static void initiatePurchase(string id)
    {
        PurchasableItem item = GetPurchasableItemById(id);
        if (item == null)
        {
            Debug.LogError("Unibiller: unknown product " + id);
            return;
        }
        initiatePurchase(item);
    }

    public static void initiatePurchase(PurchasableItem item)
    {
        if (item == null)
            return;
        string receipt;
        if (s_paid.TryGetValue(item.Id, out receipt))
        {
            s_paid.Remove(item.Id);
            Debug.Log("Unibiller: purchase complete " + item.Id);
            if (onPurchaseCompleteEvent != null)
                onPurchaseCompleteEvent(new PurchaseEvent(item, receipt));
        }
        else
        {
            Debug.Log("Unibiller: purchase cancelled " + item.Id);
            if (onPurchaseCancelled != null)
                onPurchaseCancelled(item);
        }
    }

    public static void restoreTransactions()
    {
        Debug.Log("Unibiller: no transactions to restore");
    }

    public static void clearTransactions()
    {
        s_paid.Clear();
    }

    /// <summary>Not a Unibill API, for the host/tests: the next purchase of this product is paid.
    /// Returns the receipt that purchase will carry.</summary>
    public static string MarkPaid(string id)
    {
        if (GetPurchasableItemById(id) == null)
            throw new ArgumentException("Unknown product " + id);
        string receipt = "receipt-" + id + "-" + Guid.NewGuid().ToString("N");
        s_paid[id] = receipt;
        return receipt;
    }
}

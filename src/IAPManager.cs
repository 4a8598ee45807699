using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In-app purchases through the store's billing service (BillingStore). The no-ads product is a
/// non-consumable remembered in PlayerPrefs; each coin pack adds its coins to a total also kept in
/// PlayerPrefs. OnStoreUpdate is raised after each change.
/// </summary>
public class IAPManager
{
    public const string PRODUCT_NO_ADS = "com.ixtetec.slime.noads01";
    public const string PRODUCT_COINS_10 = "com.ixtetec.slime.test10shekels";
    public const string PRODUCT_COINS_50 = "com.ixtetec.slime.test50shekels";

    private const string PURCHASED_KEY_PREFIX = "IAPPurchased_";
    private const string COINS_KEY = "IAPCoins";

    /// <summary>
    /// Coins added by each consumable coin pack.
    /// </summary>
    private static readonly Dictionary<string, int> coinPacks = new Dictionary<string, int>()
    {
        { PRODUCT_COINS_10, 10 },
        { PRODUCT_COINS_50, 50 },
    };

    /// <summary>
    /// Products bought once and kept (restorable).
    /// </summary>
    private static readonly List<string> nonConsumables = new List<string>() { PRODUCT_NO_ADS };

    private static IAPManager instance = null;

    /// <summary>
    /// Created on first use.
    /// </summary>
    public static IAPManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new IAPManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Raised with the product id after a purchase or restore changed what is owned, and with null
    /// after ClearAll.
    /// </summary>
    public event Action<string> OnStoreUpdate;

    /// <summary>
    /// Whether the no-ads product is owned.
    /// </summary>
    public bool NoAds
    {
        get { return CheckIfProductPurchased(PRODUCT_NO_ADS); }
    }

    private IAPManager()
    {
    }

    /// <summary>
    /// Asks the store to buy the product; the answer comes later. A paid non-consumable is
    /// remembered, a paid coin pack adds its coins; an unpaid purchase changes nothing. Unknown
    /// product ids are refused with an error.
    /// </summary>
    public void BuyProduct(string productId, string payload)
    {
        if (!coinPacks.ContainsKey(productId) && !nonConsumables.Contains(productId))
        {
            Debug.LogError("IAP: unknown product: " + productId);
            return;
        }

        BillingStore.Purchase(productId, paid =>
        {
            if (!paid)
            {
                Debug.Log("IAP: purchase not completed: " + productId);
                return;
            }

            if (coinPacks.ContainsKey(productId))
            {
                PlayerPrefs.SetInt(COINS_KEY, GetCoins() + coinPacks[productId]);
            }
            else
            {
                PlayerPrefs.SetInt(PURCHASED_KEY_PREFIX + productId, 1);
            }
            PlayerPrefs.Save();

            RaiseStoreUpdate(productId);
        });
    }

    /// <summary>
    /// Forgets every purchase and the coins.
    /// </summary>
    public void ClearAll()
    {
        foreach (string productId in nonConsumables)
        {
            PlayerPrefs.SetInt(PURCHASED_KEY_PREFIX + productId, 0);
        }
        PlayerPrefs.SetInt(COINS_KEY, 0);
        PlayerPrefs.Save();

        RaiseStoreUpdate(null);
    }

    /// <summary>
    /// Asks the store what is owned (the answer comes later) and remembers each owned
    /// non-consumable not yet remembered.
    /// </summary>
    public void RestorePurchases()
    {
        BillingStore.Restore(owned =>
        {
            foreach (string productId in owned)
            {
                if (!nonConsumables.Contains(productId) || CheckIfProductPurchased(productId))
                {
                    continue;
                }

                PlayerPrefs.SetInt(PURCHASED_KEY_PREFIX + productId, 1);
                PlayerPrefs.Save();
                RaiseStoreUpdate(productId);
            }
        });
    }

    /// <summary>
    /// Whether a non-consumable product is owned; coin packs are used up, so always false for them.
    /// </summary>
    public bool CheckIfProductPurchased(string productId)
    {
        return PlayerPrefs.GetInt(PURCHASED_KEY_PREFIX + productId, 0) == 1;
    }

    /// <summary>
    /// Coins bought so far.
    /// </summary>
    public int GetCoins()
    {
        return PlayerPrefs.GetInt(COINS_KEY, 0);
    }

    private void RaiseStoreUpdate(string productId)
    {
        if (OnStoreUpdate != null)
        {
            OnStoreUpdate(productId);
        }
    }
}

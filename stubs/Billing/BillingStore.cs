// Stand-in for the app store's billing service behind IAPManager: every purchase and restore answers unpaid, unless a test marked the product paid.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class BillingStore
{
    /// <summary>Products a test marked paid, with whether each is consumable.</summary>
    private static Dictionary<string, bool> paid = new Dictionary<string, bool>();

    /// <summary>
    /// Test hook: purchases of productId succeed from now on; a non-consumable is also listed by
    /// Restore.
    /// </summary>
    public static void MarkPaid(string productId, bool consumable = false)
    {
        paid[productId] = consumable;
    }

    /// <summary>Answers one frame later: done(true) when a test marked productId paid, else done(false).</summary>
    public static void Purchase(string productId, Action<bool> done)
    {
        bool isPaid = productId != null && paid.ContainsKey(productId);
        Engine.AfterFrames(1, () =>
        {
            if (done != null)
            {
                done(isPaid);
            }
        });
    }

    /// <summary>Answers one frame later with the non-consumable products a test marked paid (none by default).</summary>
    public static void Restore(Action<List<string>> done)
    {
        var owned = new List<string>();
        foreach (var entry in paid)
        {
            if (!entry.Value)
            {
                owned.Add(entry.Key);
            }
        }

        Engine.AfterFrames(1, () =>
        {
            if (done != null)
            {
                done(owned);
            }
        });
    }
}

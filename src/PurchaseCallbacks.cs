/*
 * Keeps separate success and failure callback lists for purchase outcomes, with one shared static
 * instance per purchase kind. Listeners register through Add, AddSuccess or AddFailure, and the
 * purchase code raises OnSuccess or OnFailure, which calls each callback in that list in
 * registration order.
 */
using System;
using System.Collections.Generic;

public class PurchaseCallbacks
{
    public static PurchaseCallbacks AddEnergyPurchase = new PurchaseCallbacks();
    public static PurchaseCallbacks NormalEnergyPurchase = new PurchaseCallbacks();
    public static PurchaseCallbacks DanceMovePurchase = new PurchaseCallbacks();

    List<PurchaseCallback> m_success = new List<PurchaseCallback>();
    List<PurchaseCallback> m_failure = new List<PurchaseCallback>();

    public void OnSuccess()
    {
        DoCallbacks(m_success);
    }

    public void OnFailure()
    {
        DoCallbacks(m_failure);
    }

    public void Add(PurchaseCallback success, PurchaseCallback failure)
    {
        AddSuccess(success);
        AddFailure(failure);
    }

    public void Remove(PurchaseCallback success, PurchaseCallback failure)
    {
        RemoveSuccess(success);
        RemoveFailure(failure);
    }

    public void AddSuccess(PurchaseCallback callback)
    {
        Add(m_success, callback);
    }

    public void RemoveSuccess(PurchaseCallback callback)
    {
        Remove(m_success, callback);
    }

    public void AddFailure(PurchaseCallback callback)
    {
        Add(m_failure, callback);
    }

    public void RemoveFailure(PurchaseCallback callback)
    {
        Remove(m_failure, callback);
    }

    /// <summary>
    /// Null callbacks are ignored, and a callback already in the list is not added again, so a
    /// listener that registers repeatedly still fires once per outcome.
    /// </summary>
    static void Add(List<PurchaseCallback> callbacks, PurchaseCallback callback)
    {
        if (callback == null)
        {
            return;
        }

        if (callbacks.Contains(callback) == false)
        {
            callbacks.Add(callback);
        }
    }

    /// <summary>
    /// Null is ignored, and removing a callback that was never added does nothing, so Remove can be
    /// paired with Add without checks.
    /// </summary>
    static void Remove(List<PurchaseCallback> callbacks, PurchaseCallback callback)
    {
        if (callback == null)
        {
            return;
        }

        if (callbacks.Contains(callback) == true)
        {
            callbacks.Remove(callback);
        }
    }

    static void DoCallbacks(List<PurchaseCallback> callbacks)
    {
        // Callbacks run in registration order over a snapshot, so the list may change during the
        // loop.
        foreach (var item in callbacks.ToArray())
        {
            if (item != null)
            {
                item();
            }
        }
    }
};

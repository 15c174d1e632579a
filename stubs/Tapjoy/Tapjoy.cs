// Stand-in for the Tapjoy offer wall SDK (namespace TapjoyUnity): never connects; requests report failure, no content is ever ready.
using System;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action<string, int> OnGetCurrencyBalanceResponse;
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;
        public static event Action<string, int> OnSpendCurrencyResponse;
        public static event Action<string> OnSpendCurrencyResponseFailure;

        /// <summary>
        /// This ignores the key and raises OnConnectFailure before returning, while the Tapjoy SDK
        /// connects with the key and raises success or failure later.
        /// </summary>
        public static void Connect(string sdkKey) { if (OnConnectFailure != null) OnConnectFailure(); }
        public static void SetDebugEnabled(bool enabled) { }

        public static void GetCurrencyBalance()
        {
            if (OnGetCurrencyBalanceResponseFailure != null) OnGetCurrencyBalanceResponseFailure("Tapjoy is not connected");
        }

        public static void SpendCurrency(int amount)
        {
            if (OnSpendCurrencyResponseFailure != null) OnSpendCurrencyResponseFailure("Tapjoy is not connected");
        }
    }

    public class TJPlacement
    {
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentDismiss;

        public static TJPlacement CreatePlacement(string placementName) { return new TJPlacement(); }

        /// <summary>No content is ever delivered, so OnContentReady is never raised.</summary>
        public void RequestContent() { }
        public bool IsContentReady() { return false; }
        public void ShowContent() { }
    }
}

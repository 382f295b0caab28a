// Stand-in for the billing service (in-app purchases). No purchase can be made here: every product
// answers unpaid, unless a test records a purchase with its own call.
using System.Collections.Concurrent;

namespace Billing
{
    public static class BillingService
    {
        private static readonly ConcurrentDictionary<string, bool> testPurchases = new ConcurrentDictionary<string, bool>();

        public static bool IsPurchased(string productId) => testPurchases.ContainsKey(productId);

        /// <summary>
        /// For tests only: records the product as paid in this process.
        /// </summary>
        public static void RecordTestPurchase(string productId)
        {
            testPurchases[productId] = true;
        }
    }
}

// Stand-in for the app stores' in-app purchasing SDK (stubs/Sdks/AppStore): no store; it records the products set up and answers every purchase unpaid unless a test sets Paid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class InAppStore
    {
        public static bool Paid;
        public static readonly List<string> Products = new List<string>();

        public static void Initialize(IEnumerable<string> productIds) => Products.AddRange(productIds);

        public static void Purchase(string productId, Action<bool> onResult) => onResult(Paid);
    }
}

// Stands in for Unity IAP (UnityEngine.Purchasing). The game only imports the namespace (no purchase code
// calls it), so it holds one empty marker class; billing answers unpaid by having nothing to buy with.
namespace UnityEngine.Purchasing { public static class PurchasingStandIn { } }

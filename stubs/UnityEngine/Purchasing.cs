// Stands in for Unity IAP (UnityEngine.Purchasing): the store the shop's cash items (ShopData BuyType 4,
// ItemSKU) are bought in. Only the members the game calls. Billing answers unpaid: Initialize hands the
// listener a store whose every purchase fails with PaymentDeclined; only a test's own call to the
// listener's ProcessPurchase can complete one.
namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown,
    }

    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public string id;
        public ProductDefinition(string id) { this.id = id; }
    }

    public class Product
    {
        public ProductDefinition definition;
        public string receipt;
        public string transactionID;
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
        public PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreController { void InitiatePurchase(string productId); }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener) { listener.OnInitialized(new UnpaidStore(listener)); }

        sealed class UnpaidStore : IStoreController
        {
            readonly IStoreListener listener;
            public UnpaidStore(IStoreListener listener) { this.listener = listener; }
            public void InitiatePurchase(string productId) =>
                listener.OnPurchaseFailed(new Product { definition = new ProductDefinition(productId) }, PurchaseFailureReason.PaymentDeclined);
        }
    }
}

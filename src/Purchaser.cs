using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sells the app's one upgrade, the full version, through Unity IAP. It is a non-consumable, so
/// once bought the store keeps a receipt for it on every later start.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener
{
    public const string kProductIDFullVersion = "fullversion";

    IStoreController m_StoreController;
    Action<Product> m_OnBuyFinished;

    public bool IsInitialized => m_StoreController != null;

    /// <summary>
    /// True only when the store holds a receipt for the full version.
    /// </summary>
    public bool IsPurchasedFullVersion => IsInitialized && FullVersion != null && FullVersion.hasReceipt;

    Product FullVersion => m_StoreController.products.WithID(kProductIDFullVersion);

    void Awake()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(kProductIDFullVersion, ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Starts buying the full version. cb gets the product once it is paid for, or null when the
    /// purchase fails or the store is not ready.
    /// </summary>
    public void Buy(Action<Product> cb)
    {
        if (!IsInitialized || FullVersion == null)
        {
            Debug.LogWarning("Purchaser: the store is not ready");
            cb?.Invoke(null);
            return;
        }

        m_OnBuyFinished = cb;
        m_StoreController.InitiatePurchase(FullVersion);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Product product = args.purchasedProduct;
        Finish(product.definition.id == kProductIDFullVersion ? product : null);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.LogWarning("Purchaser: the purchase failed: " + failureReason);
        Finish(null);
    }

    void Finish(Product product)
    {
        Action<Product> cb = m_OnBuyFinished;
        m_OnBuyFinished = null;
        cb?.Invoke(product);
    }
}

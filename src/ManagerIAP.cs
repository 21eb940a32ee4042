using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using Facebook.MiniJSON;



#region Callbacks

public delegate void RestorePurchasesResult(bool status);

public delegate bool PurchaseResultOk(string itemId, bool suspect, string signedData, string signature);

public delegate void PurchaseResultError(string error);

#endregion



// Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
public class ManagerIAP : MonoBehaviour, IStoreListener
{
   /// <summary>
   /// Set by the first Awake; later copies remove themselves.
   /// </summary>
   public static ManagerIAP instance;

   private IStoreController m_controller;
   private IAppleExtensions m_appleExtensions;
   private IGooglePlayStoreExtensions m_googlePlayStoreExtensions;
   /// <summary>
   /// Set just before InitiatePurchase and cleared in ProcessPurchase and OnPurchaseFailed; while
   /// set, PurchaseProduct returns without calling either callback.
   /// </summary>
   private bool m_purchaseInProgress;

   /// <summary>
   /// Callbacks are overwritten by Initialize, RestorePurchases and PurchaseProduct, so only the
   /// most recent caller's callbacks receive results.
   /// </summary>
   private PurchaseResultOk m_callbackPurchaseResultOk;
   private PurchaseResultError m_callbackPurchaseResultError;
   /// <summary>
   /// Held between ProcessPurchase (or a duplicate-transaction failure) and ConfirmPurchase or
   /// CancelPurchase.
   /// </summary>
   private Product m_pendingPurchasedProduct;
   private bool m_initialized;
   
   /// <summary>
   /// Returns null until OnInitialized has supplied the controller; the name is mapped to a store
   /// ID through g_Globals.GetProductId.
   /// </summary>
   public Product GetProductByName(string pn)
   {
      if (m_controller == null || m_controller.products == null)
         return null;
      else
         return m_controller.products.WithID(g_Globals.GetProductId(pn));
   }
   
   public string GetProductPriceByName(string pn)
   {
      Product p = GetProductByName(pn);
      // "?" stands in for the price while the product or its metadata is unknown.
      if (p == null || p.metadata == null || p.metadata.localizedPriceString == null)
         return "?";
      else
         return p.metadata.localizedPriceString;
   }
   
   public bool IsInitialized()
   {
      return m_initialized;
   }

   /// <summary>
   /// m_initialized is set as soon as initialization is started, before the store answers;
   /// OnInitializeFailed clears it so a later call can retry.
   /// </summary>
   public void Initialize(PurchaseResultOk callbackOk)
   {
      if (m_initialized == true)
         return;
         
      m_callbackPurchaseResultOk = callbackOk;
      
      StandardPurchasingModule module = StandardPurchasingModule.Instance();
      ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
      
      foreach (string p in g_Globals.m_allIAP)
      {
         // IDs containing "token" are registered as consumable and all others as non-consumable,
         // so renaming an ID changes its product type.
         builder.AddProduct(p, !p.Contains("token") ? ProductType.NonConsumable : ProductType.Consumable);
      }
      
      // Bind UnityIAP to the Google Play Store.
	   UnityPurchasing.Initialize (this, builder);
	   
	   m_initialized = true;
   }
   
   public void RestorePurchases(RestorePurchasesResult callbackResult, PurchaseResultOk callbackOk, PurchaseResultError callbackError)
   {
      // Without a controller or the Google Play extension the result is false at once and the
      // stored callbacks stay unchanged.
      if (m_controller != null && m_googlePlayStoreExtensions != null)    
      {
         // Replaced before restoring so purchases reported during the restore reach these
         // callbacks.
         m_callbackPurchaseResultOk = callbackOk;
         m_callbackPurchaseResultError = callbackError;
         
         Debug.Log("RestoreTransactions...");
         m_googlePlayStoreExtensions.RestoreTransactions((bool status) =>
         {
            callbackResult(status);
         });
      
      }
      else
      {
         callbackResult(false);
      }   
   }

   // This function is called when you want to initiate a purchase.
   public void PurchaseProduct(string pn, PurchaseResultOk callbackOk, PurchaseResultError callbackError)
   {
      if (m_purchaseInProgress == true)
         return;
         
      m_callbackPurchaseResultOk = callbackOk;
      m_callbackPurchaseResultError = callbackError;

      // If Purchasing has been initialized
      if (m_controller != null)
      {
         // Look up the product in the Purchasing system's products collection.
         Product product = GetProductByName(pn);
         
         // If the product exists...
         if (product != null)
         {
            // ... buy the product.
            m_purchaseInProgress = true;
            // The flag is set first so a second tap during the store dialog is ignored.
            m_controller.InitiatePurchase (product);
         }
         else
         {
            m_callbackPurchaseResultError("UnknownProduct");
         }
      }
      else
      {
         m_callbackPurchaseResultError("NotInitialized");
      }
   }

   // Called when Unity IAP is ready to make purchases.
   public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
   {
      m_controller = controller;
      m_appleExtensions = extensions.GetExtension<IAppleExtensions>();
      m_googlePlayStoreExtensions = extensions.GetExtension<IGooglePlayStoreExtensions>();
	   
      // Check if we have to restore object purchases
      if (m_controller != null)
      {
         bool restored = false;
         // Any non-consumable with a receipt that billing data lacks is granted again; the save
         // runs once, and only if something was granted.
         foreach (Product p in m_controller.products.all)
         {
            if (p.hasReceipt == true && p.definition.type == ProductType.NonConsumable)
            {
               string mainId = g_BillingData.GetMainIdIAP(p.definition.id);
               if (g_BillingData.HasItem(mainId) == false)
               {
                  Debug.Log("Restoring previous purchase: " + mainId);
                  g_BillingData.GiveItem(mainId, false);
                  restored = true;
               }
            }
         }
         
         if (restored == true)
            g_SaveData.Save();
      }
   }

   // Called when Unity IAP encounters an unrecoverable initialization error.
   //
   // Note that this will not be called if Internet is unavailable; Unity IAP
   // will attempt initialization until it becomes available.
   public void OnInitializeFailed(InitializationFailureReason error)
   {
      // Allows Initialize to run again after a failure.
      m_initialized = false;
      
      Console.Log("Billing failed to initialize!");
      switch (error)
      {
         case InitializationFailureReason.AppNotKnown:
            Console.LogError("Is your App correctly uploaded on the relevant publisher console?");
            break;
         case InitializationFailureReason.PurchasingUnavailable:
            // Ask the user if billing is disabled in device settings.
            Console.Log("Billing disabled!");
            break;
         case InitializationFailureReason.NoProductsAvailable:
            // Developer configuration error; check product metadata.
            Console.Log("No products available for purchase!");
            break;
      }
   }

   public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEventArgs)
   {
      // Process the result
      m_pendingPurchasedProduct = purchaseEventArgs.purchasedProduct;

      Debug.Log("Purchase OK:    " + purchaseEventArgs.purchasedProduct.definition.id);
      Debug.Log("Receipt:        " + purchaseEventArgs.purchasedProduct.receipt);
      Debug.Log("Transaction Id: " + purchaseEventArgs.purchasedProduct.transactionID);
      
      m_purchaseInProgress = false;
      
      // The receipt must be a JSON object with non-empty string Payload and TransactionID entries;
      // otherwise an error is reported and the purchase stays Pending.
      var dict = Json.Deserialize(purchaseEventArgs.purchasedProduct.receipt) as Dictionary<string, object>;
      if (dict == null)
      {
         if (m_callbackPurchaseResultError != null)
         {
            m_callbackPurchaseResultError("NoReceipt");
         }
         return PurchaseProcessingResult.Pending;
      }

      string payload = (string)dict["Payload"];
      string transactionID= (string)dict["TransactionID"];
      if (payload.Length == 0 || transactionID.Length == 0)
      {
         if (m_callbackPurchaseResultError != null)
         {
            m_callbackPurchaseResultError("BadReceipt");
         }
         return PurchaseProcessingResult.Pending;
      }

      if (m_callbackPurchaseResultOk != null)
      {
         // The ok callback gets the main item ID and the Base64 of the UTF-8 payload and
         // transaction ID, e.g. "abc" becomes "YWJj". Returning true leaves the purchase Pending
         // until ConfirmPurchase; returning false applies it and completes it here.
         if (m_callbackPurchaseResultOk(g_BillingData.GetMainIdIAP(purchaseEventArgs.purchasedProduct.definition.id), 
                                        false,
                                        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(payload)),
                                        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(transactionID))) == true)
         {
            return PurchaseProcessingResult.Pending;
         }
         else
         {
            // Apply results of purchase
            g_BillingData.OnPurchased(m_pendingPurchasedProduct);
         
            return PurchaseProcessingResult.Complete;
         }
      }
      
      // You should always return either Complete or Pending here.
      // If this function returns PurchaseProcessingResult.Pending, ProcessPurchase
      // will be called again with this Product at some point in the future,
      // allowing the user to finish this dialog and try again.
      // Note that without PurchaseProcessingResult.Pending it is more difficult to
      // handle problems such as network errors, application crashes, and credit
      // card payment upgrades (for example, the user purchases with a credit card,
      // and the payment is still being processed when the user next runs your
      // application - you may be given free access to the product before the payment
      // has actually been authorized)
      return PurchaseProcessingResult.Complete;
   }

   /// <summary>
   /// The purchase is granted before the store is told to confirm it; the pending product is
   /// cleared in every case.
   /// </summary>
   public void ConfirmPurchase()
   {
      if (m_pendingPurchasedProduct != null)
      {
         // Apply results of purchase
         g_BillingData.OnPurchased(m_pendingPurchasedProduct);
         m_controller.ConfirmPendingPurchase(m_pendingPurchasedProduct);
      }
      
      m_pendingPurchasedProduct = null;
   }
   
   /// <summary>
   /// Only forgets the product; the store transaction remains pending.
   /// </summary>
   public void CancelPurchase()
   {
      m_pendingPurchasedProduct = null;
   }
   
   public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
   {
      // A product purchase attempt did not succeed. Check failureReason for more detail.
      // Consider showing your UI  to indicate that the purchase was unsuccessful.
      //
      // Note that, for correct store-specific transaction accounting, Unity IAP requires
      // that your application trigger initiated each product's purchase, through
      // the call IStoreController.InitiatePurchase.

      // Purchase failed events are triggered when the purchasing system itself ("underlying store",
      // for example Apple App Store or Google Play) cannot process the requested purchase.
      // This might be due to the device itself being unable to connect (no network connection)
      // or a failure in the validation portion of the purchasing system itself (this is
      // unusual but can happen).
      Debug.Log("Purchase failed: " + item.definition.id);
      Debug.Log(r);

      // Cleared on every failure so a new purchase can be started.
      m_purchaseInProgress = false;

      // If the transaction is restored, we should not propose a purchase to the user again
      // since they've already paid for it. So we have to check if the product in question has already been paid for, or
      // else we check the api to see if the product should be applied to the user in question. Check your terms of service
      // to see if this is appropriate or not. It is not appropriate for consumables.
      if (r == PurchaseFailureReason.DuplicateTransaction &&
          item.definition.type == ProductType.NonConsumable &&
          m_callbackPurchaseResultOk != null)
      {
         // Kept so a later ConfirmPurchase can grant and confirm it.
         m_pendingPurchasedProduct = item;
         
         if (m_pendingPurchasedProduct.receipt != null)
         {
            var dict = Json.Deserialize(m_pendingPurchasedProduct.receipt) as Dictionary<string, object>;
            if (dict == null)
            {
               if (m_callbackPurchaseResultError != null)
               {
                  m_callbackPurchaseResultError("NoReceipt");
               }
               return;
            }

            string payload = (string)dict["Payload"];
            string transactionID= (string)dict["TransactionID"];
            if (payload.Length == 0 || transactionID.Length == 0)
            {
               if (m_callbackPurchaseResultError != null)
               {
                  m_callbackPurchaseResultError("BadReceipt");
               }
               return;
            }

            m_callbackPurchaseResultOk(
                     g_BillingData.GetMainIdIAP(item.definition.id), 
                     true,
                     Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(payload)),
                     Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(transactionID)));
            return;
         }
         else
         {
            if (m_callbackPurchaseResultError != null)
            {
               m_callbackPurchaseResultError("NoReceipt");
            }
            return;
         }
      }
      
      if (m_callbackPurchaseResultError != null)
      {
         m_callbackPurchaseResultError("PurchaseFailed");
      }
   }


   /// <summary>
   /// The first instance survives scene loads; later ones destroy only this component, not their
   /// GameObject.
   /// </summary>
   public void Awake()
   {
      if(instance == null)
      {
         //If not, set instance to this
         instance = this;
         
         DontDestroyOnLoad(this);
      }
      //If instance already exists:
      else
      {
         //Then destroy this. This enforces our singleton pattern.
         Destroy(this);
         return;
      }
   }

   // This object is an implementation detail, so there's no need for the docs
   // to show it.
   /// <exclude />
   void OnTransactionsRestored (bool success)
   {
        Debug.Log("Transactions restored: " + success);
   }

   // This object is an implementation detail, so there's no need for the docs
   // to show it.
   /// <exclude />
   void OnDeferred (Product item)
   {
        Debug.Log("Purchase deferred: " + item.definition.id);
   }
}

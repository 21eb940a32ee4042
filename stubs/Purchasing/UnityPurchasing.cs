// Stands in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid unless a test sets TestStore.Pay.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, DuplicateTransaction }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	/// <summary>Test hook: only a test sets it. When true, InitiatePurchase pays with a unified receipt.</summary>
	public static class TestStore
	{
		public static bool Pay;
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IAppleExtensions { }
	public interface IGooglePlayStoreExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }
		public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString = "";
		public string localizedTitle = "";
		public string isoCurrencyCode = "";
		public decimal localizedPrice;
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

		internal Product(ProductDefinition d)
		{
			definition = d;
			// Metadata here holds no store data: the title is the id, the price strings are empty
			// and the price is zero, where Unity IAP fills them from the store.
			metadata = new ProductMetadata { localizedTitle = d.id };
		}
	}

	public class ProductCollection
	{
		readonly List<Product> m_products;
		internal ProductCollection(List<Product> p) { m_products = p; }
		public Product[] all { get { return m_products.ToArray(); } }
		public Product WithID(string id) { return m_products.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new Store(listener, builder.m_products.Select(d => new Product(d)).ToList());
			// The listener hears OnInitialized before Initialize returns; Unity IAP answers later,
			// once the store has replied.
			listener.OnInitialized(store, store);
		}

		// The store of a phone that never pays: no receipts, no restores, every purchase fails unless TestStore.Pay.
		class Store : IStoreController, IExtensionProvider, IGooglePlayStoreExtensions
		{
			readonly IStoreListener m_listener;
			public ProductCollection products { get; private set; }

			public Store(IStoreListener listener, List<Product> p) { m_listener = listener; products = new ProductCollection(p); }

			public void InitiatePurchase(Product product)
			{
				if (!TestStore.Pay)
				{
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
					return;
				}
				product.transactionID = "TEST." + Guid.NewGuid().ToString("N");
				product.receipt = Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object> {
					{ "Store", "GooglePlay" }, { "TransactionID", product.transactionID },
					{ "Payload", Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object> { { "productId", product.definition.id } }) } });
				m_listener.ProcessPurchase(new PurchaseEventArgs(product));
			}

			/// <summary>
			/// Does nothing, and ProcessPurchase's answer is ignored, so a Pending purchase is
			/// never held as Unity IAP holds it.
			/// </summary>
			public void ConfirmPendingPurchase(Product product) { }

			public T GetExtension<T>() { return this is T t ? t : default(T); }

			/// <summary>
			/// Reports success at once and restores nothing, where Unity IAP calls ProcessPurchase
			/// for each restored purchase.
			/// </summary>
			public void RestoreTransactions(Action<bool> callback) { callback(true); }
		}
	}
}

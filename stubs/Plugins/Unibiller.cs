// Stands in for the Unibill billing plugin's Unibiller: it initialises, and every purchase answers failed (unpaid).
using System;
using System.Collections.Generic;

namespace Unibill
{
	public static class Unibiller
	{
		public static event Action<UnibillState> onBillerReady;
		public static event Action<bool> onTransactionsRestored;
		public static event Action<PurchasableItem> onPurchaseCancelled;
		public static event Action<PurchasableItem> onPurchaseFailed;
		public static event Action<PurchaseEvent> onPurchaseCompleteEvent;

		public static void Initialise(List<ProductDefinition> products)
		{
			// The product list is ignored, and SUCCESS is raised at once, inside this call.
			if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
		}

		public static void initiatePurchase(string productId, string developerPayload)
		{
			if (onPurchaseFailed != null) onPurchaseFailed(new PurchasableItem(productId));
		}

		public static void restoreTransactions()
		{
			if (onTransactionsRestored != null) onTransactionsRestored(false);
		}

		public static int GetPurchaseCount(PurchasableItem item)
		{
			return 0;
		}
	}
}

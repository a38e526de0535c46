// Stands in for the Unibill billing plugin's Unibiller: it initialises, and every purchase answers failed (unpaid) unless a test calls TestAnswerPaid(true).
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

		static bool answerPaid = false;
		static Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

		// For tests only: nothing in the game or the player calls it.
		public static void TestAnswerPaid(bool paid)
		{
			answerPaid = paid;
		}

		public static void Initialise(List<ProductDefinition> products)
		{
			if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
		}

		public static void initiatePurchase(string productId, string developerPayload)
		{
			PurchasableItem item = new PurchasableItem(productId);
			if (!answerPaid)
			{
				if (onPurchaseFailed != null) onPurchaseFailed(item);
				return;
			}
			purchaseCounts[productId] = GetPurchaseCount(item) + 1;
			if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(item, ""));
		}

		public static void restoreTransactions()
		{
			if (onTransactionsRestored != null) onTransactionsRestored(false);
		}

		public static int GetPurchaseCount(PurchasableItem item)
		{
			int count;
			return purchaseCounts.TryGetValue(item.Id, out count) ? count : 0;
		}
	}
}

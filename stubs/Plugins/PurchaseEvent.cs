// Stands in for the Unibill billing plugin's PurchaseEvent: the item bought and its receipt (always empty here).
namespace Unibill
{
	public class PurchaseEvent
	{
		public PurchasableItem PurchasedItem { get; private set; }
		public string Receipt { get; private set; }
	}
}

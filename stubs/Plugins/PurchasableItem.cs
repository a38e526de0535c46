// Stands in for the Unibill billing plugin's PurchasableItem: a product, named by its id.
namespace Unibill
{
	public class PurchasableItem
	{
		public string Id { get; private set; }
		public string name { get; private set; }

		public PurchasableItem(string id)
		{
			Id = id;
			name = id;
		}
	}
}

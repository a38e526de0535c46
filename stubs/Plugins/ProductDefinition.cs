// Stands in for the Unibill billing plugin's ProductDefinition (the game passes only a null list of them).
namespace Unibill
{
	public class ProductDefinition
	{
	}
}

// Stands in for the Unibill billing plugin's UnibillState: how initialisation went.
namespace Unibill
{
	public enum UnibillState
	{
		SUCCESS,
		CRITICAL_ERROR,
	}
}

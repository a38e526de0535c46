// GameObject helpers: child objects and the unit components.
using UnityEngine;

public static class GameObjectExtensions
{
	//-------------------------------------------------------------
	// A new GameObject with that name, parented under go.
	public static GameObject CreateChild(this GameObject go, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = go.transform;
		return child;
	}

	//-------------------------------------------------------------
	public static UnitMoveComponent GetUnitMove(this GameObject go)
	{
		return go.GetComponent<UnitMoveComponent>();
	}

	//-------------------------------------------------------------
	public static UnitDataComponent GetUnitData(this GameObject go)
	{
		return go.GetComponent<UnitDataComponent>();
	}
}

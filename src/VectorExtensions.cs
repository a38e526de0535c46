// Conversions between Vector2 and Vector3 (z = 0).
using UnityEngine;

public static class VectorExtensions
{
	//-------------------------------------------------------------
	public static Vector2 ToVector2(this Vector3 v)
	{
		// z is dropped.
		return new Vector2(v.x, v.y);
	}

	//-------------------------------------------------------------
	public static Vector3 ToVector3(this Vector2 v)
	{
		return new Vector3(v.x, v.y, 0);
	}
}

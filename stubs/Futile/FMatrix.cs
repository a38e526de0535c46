// Stand-in for Futile's FMatrix: a 2D affine transform (x' = a*x + c*y + tx, y' = b*x + d*y + ty).
using UnityEngine;

public class FMatrix
{
	public float a = 1, b, c, d = 1, tx, ty;

	// Scale, then rotate clockwise by rotation degrees (Futile's sense), then move to (x, y).
	public void SetScaleThenRotate(float x, float y, float scaleX, float scaleY, float rotation)
	{
		float r = -rotation * Mathf.Deg2Rad;
		float cos = Mathf.Cos(r), sin = Mathf.Sin(r);
		a = scaleX * cos; b = scaleX * sin;
		c = -scaleY * sin; d = scaleY * cos;
		tx = x; ty = y;
	}

	// This = parent ∘ child: a child-local point goes through child, then parent.
	public void ConcatAndCopyValues(FMatrix child, FMatrix parent)
	{
		float na = parent.a * child.a + parent.c * child.b, nb = parent.b * child.a + parent.d * child.b;
		float nc = parent.a * child.c + parent.c * child.d, nd = parent.b * child.c + parent.d * child.d;
		float ntx = parent.a * child.tx + parent.c * child.ty + parent.tx, nty = parent.b * child.tx + parent.d * child.ty + parent.ty;
		a = na; b = nb; c = nc; d = nd; tx = ntx; ty = nty;
	}

	public Vector2 Transform(Vector2 p) { return new Vector2(a * p.x + c * p.y + tx, b * p.x + d * p.y + ty); }

	public Vector2 InverseTransform(Vector2 p)
	{
		float det = a * d - b * c;
		if (det == 0) return Vector2.zero;
		float x = p.x - tx, y = p.y - ty;
		return new Vector2((d * x - c * y) / det, (a * y - b * x) / det);
	}

	public void ApplyVector3FromLocalVector2(ref Vector3 outVector, Vector2 localVector, float z)
	{
		outVector.x = a * localVector.x + c * localVector.y + tx;
		outVector.y = b * localVector.x + d * localVector.y + ty;
		outVector.z = z;
	}
}

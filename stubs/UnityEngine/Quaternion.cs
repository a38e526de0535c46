// Stand-in for UnityEngine.Quaternion: a rotation (x, y, z, w).
using System;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		internal static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		// Rotation by Euler angles in degrees (Z, then X, then Y as Unity does).
		public static Quaternion Euler(Vector3 e)
		{
			double d = Math.PI / 360.0;
			double cx = Math.Cos(e.x * d), sx = Math.Sin(e.x * d);
			double cy = Math.Cos(e.y * d), sy = Math.Sin(e.y * d);
			double cz = Math.Cos(e.z * d), sz = Math.Sin(e.z * d);
			return new Quaternion(
				(float)(sx * cy * cz + cx * sy * sz),
				(float)(cx * sy * cz - sx * cy * sz),
				(float)(cx * cy * sz - sx * sy * cz),
				(float)(cx * cy * cz + sx * sy * sz));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
	}
}

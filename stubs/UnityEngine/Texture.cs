// Stand-in for UnityEngine.Texture and Texture2D: sizes only, no pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
		public FilterMode filterMode;
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
}

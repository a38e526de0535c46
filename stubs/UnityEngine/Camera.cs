// Stand-in for UnityEngine.Camera: settings only, nothing is drawn.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public Color backgroundColor;
		public CameraClearFlags clearFlags;
		public float depth;
		public float nearClipPlane;
		public float farClipPlane;
		public bool orthographic;
		public float orthographicSize;
		public Rect rect;
	}
}

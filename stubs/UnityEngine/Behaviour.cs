// Stand-in for UnityEngine.Behaviour: a component that can be enabled or disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool isEnabled = true;

		// Like Unity, turning a started behaviour off calls OnDisable, on again calls OnEnable.
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (owner != null && !destroyed) Messages.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}
}

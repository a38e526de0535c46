// Stand-in for the UnityEngine enums the scripts name: TouchPhase, RuntimePlatform, FilterMode, CameraClearFlags, NetworkReachability, DeviceType, LogType.
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Ended }

	public enum RuntimePlatform { IPhonePlayer, Android, LinuxPlayer, WP8Player, PSP2 }

	public enum FilterMode { Point }

	public enum CameraClearFlags { SolidColor }

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public enum DeviceType { Desktop }

	public enum LogType { Error, Log, Exception }
}

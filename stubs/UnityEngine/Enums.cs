// Stand-in for the UnityEngine enums the scripts name: TouchPhase, RuntimePlatform, FilterMode, CameraClearFlags, NetworkReachability, DeviceType, LogType.
namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WP8Player, PSP2 }

	public enum FilterMode { Point, Bilinear, Trilinear }

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public enum LogType { Error, Assert, Warning, Log, Exception }
}

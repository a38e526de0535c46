// Stand-in for UnityEngine.SystemInfo: this machine as a desktop device.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string deviceModel { get { return "PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
	}
}

// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: the local user never signs in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static ILocalUser localUser { get; } = new LocalUser();
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
	}

	// Authenticate and LoadFriends answer false at once.
	public class LocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }
		public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		public void LoadFriends(Action<bool> callback) { if (callback != null) callback(false); }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	// Named by a using directive only; the platform is never active here.
	public class GameCenterPlatform
	{
	}
}

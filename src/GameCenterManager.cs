/*
 * Wraps platform social services behind a singleton component that registers itself as Instance
 * when constructed. Create builds a GameObject carrying the component and keeps it across scene
 * loads. Platform checks gate each call: friends load through Social.localUser only on iPhone or
 * Android. On other platforms, LoadPlayers and LoadMatches invoke their callbacks at once,
 * LoadMatches with null. IsAuthenticated reports the protected authenticated flag.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;

public class GameCenterManager : MonoBehaviour {
	protected bool authenticated = false;
	
	public GameCenterManager()
	{
		// Each construction overwrites the static reference, so Instance points to the most
		// recently built component.
		m_instance = this;
	}

	private static GameCenterManager m_instance = null;
	public static GameCenterManager Instance 
	{
		get {
			return m_instance;
		}
	}

	public bool IsAuthenticated { get { return authenticated; } } 
	
	public static void Create()
	{
		GameObject go = new GameObject("GameCenterManager");
		go.AddComponent<GameCenterManager>();
		// Keeping the object across scene loads keeps the component Instance refers to alive as
		// well.
		DontDestroyOnLoad(go);
	}
	
	public static void RegisterAuthenticate()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
			return;
	}
	
	public void Authenticate(bool prompt = true, System.Action OnAuthenticated = null) {
	}

	public void RegisterEventHandler()
	{
	}
	
	public void LoadFriends(Action<bool> cb = null)
    {
		if (Application.platform != RuntimePlatform.IPhonePlayer && 
			Application.platform != RuntimePlatform.Android)
			return;
        // cb receives the success flag from Social; on other platforms it is never called.
        Social.localUser.LoadFriends(cb);
    }

	public void SubmitScore(int score, string leaderboard)
	{
	}

	public void IssueChallengeWithLastScore()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
			return;

	}

	public void ShowLeaderboard(string leaderboard)
	{
	}

	public void LoadScores()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
			return;
	}

	public void LoadPlayers(object[] identifiers, Action a)
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			// Off iPhone the callback runs immediately, so callers waiting on it are not left
			// hanging.
			a();
			return;
		}
    }

    public string GetPlayerAlias(string pid)
    {
        return "Unknown";
    }

	public void LoadMatches(Action<System.Object[]> a)
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			// Off iPhone the callback gets null rather than an array, so handlers must accept
			// null.
			a(null);
			return;
		}	
    }
}

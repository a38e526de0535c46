/*
 * Computer-controlled player whose constructor creates a child GameObject under the game object,
 * attaches PlayerAIBehavior and links it back. Behavior and Release pass through to that
 * component.
 */
using UnityEngine;

public class PlayerAI : FWPlayer
{
	protected GameObject playergo;
	protected PlayerAIBehavior behavior;
	
	
	
	public PlayerAI()
	{
		playergo = GameObjectExtensions.CreateChild(Game.Instance.GameObj, "PlayerAI");
		
		behavior = playergo.AddComponent<PlayerAIBehavior>();
		behavior.Player = this;
	}
	
	public override bool IsLocalPlayer
	{
		get
		{
			return false;
		}
	}

	public PlayerAIBehavior.AIBehavior Behavior
	{
		get {return behavior.Behavior;}
		set {behavior.Behavior = value;}
	}

	public override void Release ()
	{
		behavior.Release();
	}
}

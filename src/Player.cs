/*
 * FWPlayer holds per-player state: team, name, id, credits starting at 10000 and units lost.
 * LocalPlayer and RemotePlayer differ only in IsLocalPlayer, and both have empty Release bodies.
 */
using UnityEngine;

public abstract class FWPlayer
{
	public Team team;
	public string name,id;
	public int credits=10000;

	public int unitlost=0;


	public abstract bool IsLocalPlayer{get;}

	public abstract void Release();

}

public class LocalPlayer:FWPlayer
{
	public LocalPlayer ()
	{
	}

	public override bool IsLocalPlayer
	{
		get{return true;}
	}

	public override void Release ()
	{

	}
}

public class RemotePlayer:FWPlayer
{
	public RemotePlayer()
	{
	}

	public override bool IsLocalPlayer
	{
		get{return false;}
	}

	public override void Release ()
	{

	}

}

/*
 * Singleton that loads per-sprite anchor hotspots from a JSON resource, then builds sprites by id
 * and applies each sprite's anchor, or 0,0 when none is listed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteManager
{
	public SpriteManager ()
	{
	}
	private static SpriteManager m_instance = new SpriteManager ();
	public static SpriteManager Instance {
		get { return m_instance;}
	}

	protected Dictionary<string,object> hotspots;

	public void LoadHotSpotFile()
	{
		TextAsset hotspotfile=(TextAsset)Resources.Load("Atlases/hotspots",typeof(TextAsset));
		if(hotspotfile==null)
		{
			ConsoleLog.Log("!!!HOTSPOT FILE IS MISSING!!!");
			return;
		}
		
		hotspots=hotspotfile.text.dictionaryFromJson();
		
		// The text is already parsed, so the asset can be released.
		Resources.UnloadAsset(hotspotfile);
	}

	public T CreateSprite<T>(string spriteid) where T:FSprite
	{
		// T needs a public constructor taking one string, or Activator throws.
		T sprite=(T)System.Activator.CreateInstance(typeof(T),spriteid);

		if(hotspots!=null&&hotspots.ContainsKey(spriteid))
		{
			Dictionary<string,object> hotspot=hotspots[spriteid] as Dictionary<string,object>;
			sprite.anchorX=System.Convert.ToSingle(hotspot["x"]);
			sprite.anchorY=System.Convert.ToSingle(hotspot["y"]);
		}
		else
		{
			sprite.anchorX=0;
			sprite.anchorY=0;
		}
		return sprite;
	}
}

/*
 * Builds a library of animated sprites from every element already loaded in Futile's atlas
 * manager, grouping frames by the sprite and animation names encoded in each element name. Frames
 * are collected in atlas order, then each animation's list is sorted by frame index and the sprite
 * names are logged one per line. Get creates the single instance lazily, so atlases must be loaded
 * before the first call; atlases loaded later are not picked up.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FAnimatedSpriteManager  {

    private Dictionary<string, FAnimatedSprite> spriteLibrary = new Dictionary<string, FAnimatedSprite>();
    public Dictionary<string, FAnimatedSprite> SpriteLibrary
    {
        get
        {
            return spriteLibrary;
        }
    }

    public FAnimatedSpriteManager()
    {
        FAtlasManager atlasManager = Futile.atlasManager;
	    foreach(FAtlas atlas in atlasManager.Atlases)
        {
	        foreach(FAtlasElement element in atlas.elements) {
		        string spriteName = element.name;
                string animationName = string.Empty;
		        int index = 0;

		        // Names are read as sprite/animation_index or sprite/index. For example,
		        // 'hero/walk_3' gives sprite 'hero', animation 'walk', frame 3, while 'hero/3'
		        // files frame 3 under the empty animation name. Names with no slash or more than
		        // one slash are skipped.
		        if(element.name.Contains("/") == false) continue;
                string[] names = element.name.Split( new char[] { '/' } );
                if (names.Length > 2) continue;
                spriteName = names[0];
                
                string[] animAndIndex = names[1].Split(new char[]{'_'});
                if (animAndIndex.Length > 1)
                {
                    animationName = animAndIndex[0];
                    // A non-numeric part here makes Convert.ToInt32 throw, which ends the
                    // constructor.
                    index = System.Convert.ToInt32(animAndIndex[1]);
                }
                else
                {
                    index = System.Convert.ToInt32(animAndIndex[0]);
                }

		        FAnimatedSprite animatedSprite = null;
		        // Sprites and animations are created on first sight, so frames from several
		        // atlases merge into one entry when they share a name.
		        spriteLibrary.TryGetValue(spriteName, out animatedSprite);
		        //if not found create a new one
		        if(animatedSprite == null) {
			        animatedSprite = new FAnimatedSprite();
			        spriteLibrary.Add(spriteName, animatedSprite);
		        }

		        FAnimation animation = null;
                animatedSprite.animations.TryGetValue(animationName, out animation);
                //if not found create a new one
                if (animation == null)
                {
                    animation = new FAnimation();
			        animatedSprite.animations.Add(animationName, animation);
		        }
		
		        animation.frames.Add( new FFrame(index, element));
	        }
        }
        string spriteNames = string.Empty;
        FFrame.FFrameComparer frameComparer = new FFrame.FFrameComparer();
        foreach (KeyValuePair<string, FAnimatedSprite> sprite in spriteLibrary)
        {
            spriteNames += sprite.Key + "\n";
            foreach (KeyValuePair<string, FAnimation> anim in sprite.Value.animations)
            {
                anim.Value.frames.Sort(frameComparer);
            }
        }
        ConsoleLog.Log(spriteNames);
    }


    private static FAnimatedSpriteManager instance = null;
    public static FAnimatedSpriteManager Get()
    { 
        if (instance == null)
        {
            instance = new FAnimatedSpriteManager();
        }
        return instance;
    }
}

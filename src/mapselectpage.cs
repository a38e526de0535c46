/*
 * Shows a menu page that previews one multiplayer map at a time as a scaled-down tile map with its
 * buildings, and lets the player step through a fixed list with the prev and next buttons. The
 * chosen name goes out through OnMapSelected, and OnBack leaves the page. The preview is built
 * when the page joins the stage and torn down when it leaves. A step that changes the index
 * releases the current preview before loading the next, so selectedmap holds one TileMap at a
 * time.
 */
using System;
using System.Collections.Generic;

public class MapSelectPage : MenuPage
{
    protected StdButton btnback;
    protected StdButton btnselect;

    protected FButton btnprev;
    protected FButton btnnext;

    /// <summary>
    /// Sets the browsing order, so "map1" is the first preview shown; LoadMap prefixes each name
    /// with "Multi/".
    /// </summary>
    protected List<string> maplist = new List<string>() { "map1", "smallmap", "twoislands", "smallmap2", "dualfront", "map3", "archipel", "narrowpassage"};
    protected int mapindex = 0;

    protected TileMap selectedmap;

    protected FSprite background;

    public Action<string> OnMapSelected;
    public Action OnBack;

    public MapSelectPage()
    {
        background = new FSprite("minimapbackground.png");
        background.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);
        AddChild(background);

        btnback = new StdButton(Language.Get("Back"));
        btnback.SignalRelease += (b) => OnBtnBack();
        btnback.SetPosition(btnback.GetWidth() / 2, Futile.screen.height - btnback.GetHeight()/2);
        AddChild(btnback);

        btnselect = new StdButton(Language.Get("Select"));
        btnselect.SignalRelease += (b) => OnBtnSelect();
        btnselect.SetPosition(Futile.screen.halfWidth, btnselect.GetHeight());
        AddChild(btnselect);

        btnprev = new FButton("btnSlideNormal.png", "btnSlideClicked.png", "Click");
        btnprev.SignalRelease += (b) => OnBtnPrev();
        btnprev.SetPosition(Futile.screen.halfWidth - 350 * Main.Instance.SpriteScale, Futile.screen.halfHeight);
        AddChild(btnprev);

        btnnext = new FButton("btnSlideNormal.png", "btnSlideClicked.png", "Click");
        btnnext.sprite.Mirror = true;
        btnnext.SignalRelease += (b) => OnBtnNext();
        btnnext.SetPosition(Futile.screen.halfWidth + 350 * Main.Instance.SpriteScale, Futile.screen.halfHeight);
        AddChild(btnnext);

        focuslist.Add(btnselect);
        focuslist.Add(btnnext);
        focuslist.Add(btnprev);
        focuslist.Add(btnback);
    }

    private void OnBtnBack()
    {
        OnBack();
    }

    private void OnBtnSelect()
    {
        OnMapSelected(maplist[mapindex]);
    }

    private void OnBtnPrev()
    {
        int prevmap = mapindex;

        // Clamps instead of wrapping: at index 0 the index stays 0, so it equals prevmap and
        // nothing reloads.
        mapindex--;
        if (mapindex < 0)
            mapindex = 0;

        if (mapindex != prevmap)
        {
            ReleaseMap();
            LoadMap();
        }
    }

    private void OnBtnNext()
    {
        int prevmap = mapindex;

        mapindex++;
        // Clamps at the last index the same way: with eight maps, next at index 7 stays at 7.
        if (mapindex > (maplist.Count-1))
            mapindex = maplist.Count - 1;

        if (mapindex != prevmap)
        {
            ReleaseMap();
            LoadMap();
        }
    }


    protected void LoadMap()
    {
        Dictionary<string, object> mapdata = null;
        mapdata = MapManager.Instance.LoadMap("Multi/" + maplist[mapindex]);

        selectedmap = TileMap.Load(mapdata, false);

        // Each building entry is a dictionary with type "bt", team "t" and flat tile index "bid",
        // each defaulting to 0 when missing.
        List<object> buildings = mapdata.GetFieldValue<List<object>>("b");

        if (buildings != null)
        {
            foreach (object b in buildings)
            {
                Dictionary<string, object> tiledata = b as Dictionary<string, object>;

                BuildingType buildingtype = (BuildingType)tiledata.GetFieldValue("bt", 0);
                Team buildingteam = (Team)tiledata.GetFieldValue("t", 0);

                int buildingblockindex = tiledata.GetFieldValue("bid", 0);
                // Row-major indexing: with MapWidth 20, bid 45 gives tilex 5 and tiley 2.
                int tilex = buildingblockindex % selectedmap.MapWidth;
                int tiley = buildingblockindex / selectedmap.MapWidth;

                TileSector tilesector = selectedmap.GetSector(tilex, tiley);

                // The sprite name is the lowercased type and team joined by a dash.
                string spritename = buildingtype.ToString().ToLower() + "-" + buildingteam.ToString().ToLower();
                
                FAnimatedSpriteInstance buildinginstance = SpriteManager.Instance.CreateSprite<FAnimatedSpriteInstance>(spritename);
                buildinginstance.x = tilesector.x;
                buildinginstance.y = tilesector.y;

                selectedmap.BuildingsLayer.AddChild(buildinginstance);
            }
        }

        // Fits the map width to 512 units times SpriteScale, so a PixelWidth of 1024 at
        // SpriteScale 1 gives 0.5; x and y then center the scaled map on screen.
        selectedmap.scale = (512f / selectedmap.PixelWidth) * Main.Instance.SpriteScale;
        selectedmap.x= Futile.screen.halfWidth - selectedmap.PixelWidth / 2 * selectedmap.scale;
        selectedmap.y = Futile.screen.halfHeight - selectedmap.PixelHeight / 2 * selectedmap.scale;
        // Pads the background 80 units wider and 40 taller than the scaled map, so it frames the
        // preview.
        background.width = selectedmap.PixelWidth * selectedmap.scale + 80 * Main.Instance.SpriteScale; 
        background.height = selectedmap.PixelHeight * selectedmap.scale + 40 * Main.Instance.SpriteScale;

        AddChild(selectedmap);
    }

    protected void ReleaseMap()
    {
        // Detaches the map from the page before releasing it, then clears the field so the next
        // LoadMap starts fresh.
        selectedmap.RemoveFromContainer();
        selectedmap.Release();
        selectedmap = null;
    }

	public override void HandleAddedToStage ()
	{
        // The preview is loaded on every entry to the stage and paired with the ReleaseMap call in
        // HandleRemovedFromStage.
        LoadMap();

		base.HandleAddedToStage ();

        EventManager.Instance.OnBack += OnBtnBack;
    }
		
	public override void HandleRemovedFromStage ()
	{
        EventManager.Instance.OnBack -= OnBtnBack;

        ReleaseMap();

		base.HandleRemovedFromStage ();
	}


}

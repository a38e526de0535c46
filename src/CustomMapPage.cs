/*
 * Lists saved custom maps and opens them in the map editor, or creates a new one. Each time the
 * page enters the stage, RefreshMapList shows the maps cached in CustomMaps, asks the server for
 * "getmaps", merges the reply into the cache under lower-case names, saves it and rebuilds the
 * list. Create opens a NewMapPopup on its own GameObject. Confirming a name that already exists
 * first asks whether to overwrite it; then DoCreateMap builds the map in the shared editor page,
 * saves it and switches to that page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomMapPage : Page
{
	protected StdButton btncreate;
	
	protected FScrollableContainer listmaps = new FScrollableContainer();

	public CustomMapPage()
	{
		float addedwidth = 0;
		if(Futile.screen.width > Main.Instance.Splashbg.width)
		{
			addedwidth = (Futile.screen.width - Main.Instance.Splashbg.width)/2;
		}

		StdButton btnback = new StdButton(Language.Get("Back"));
		// Both buttons on this page act on press rather than on release.
		btnback.SignalPress += delegate(FButton button) {
			OnBtnBack();
		};
		AddChild(btnback);

		btncreate = new StdButton(Language.Get("Create"));
		btncreate.SignalPress += new FButton.ButtonSignalDelegate(CreateMap);

		AddChild(btncreate);

		float editorwidth = 600 * Main.Instance.SpriteScale;
		float editorheight = Futile.screen.height;

		// The width left after the editor column and the create button is split into three equal
		// gaps; a 1024-wide screen with a 600 editor and a 200-wide button gives about 74.7.
		float margin = (Futile.screen.width - editorwidth - btncreate.sprite.width)/3;

		btnback.SetPosition(addedwidth+ btnback.sprite.GetWidth()/2 + margin,Futile.screen.height - (btnback.sprite.GetHeight()/2));
		btncreate.SetPosition(addedwidth+ btncreate.sprite.GetWidth()/2 + margin,Futile.screen.halfHeight + btncreate.sprite.GetHeight());
		
		// The list starts after the button and two gaps and its y is the screen top; the touch
		// region covers the editor column over the full height.
		listmaps.x = btncreate.sprite.width + margin*2 ;
		listmaps.y = editorheight;
		listmaps.TouchRegion = new Bounds2D(listmaps.x,0,listmaps.x + editorwidth,editorheight);
		
		AddChild(listmaps);
	}

	private void OnBtnBack()
	{
		Main.Instance.GoToPage(Main.Instance.Mainmenupage,PageTransitionType.Immediate);
	}

	private void CreateMap(FButton b)
	{
		// The popup lives on a child GameObject of Main, which is destroyed on cancel or after a
		// map is created; closing the popup alone does not remove it.
		GameObject createmapgo = Main.Instance.gameObject.CreateChild("NewMapBox");
		NewMapPopup popup = createmapgo.AddComponent<NewMapPopup>();



		popup.OnOk = delegate {
			// Names are compared in lower case, matching how DoCreateMap and RefreshMapList store
			// keys, so "Desert" collides with "desert".
			if(CustomMaps.Instance.Maps.ContainsKey(popup.MapName.ToLower()))
			{
				Main.Instance.MessageBox.Show("stdmessagebox",600,300);
				Main.Instance.MessageBox.SetText("txt","Warning There is already a map of this name, you are going to overwrite it!");
				Main.Instance.MessageBox.SetActionOnButton("btnok",Language.Get("Ok"),delegate {
					DoCreateMap(createmapgo,popup);
					Main.Instance.MessageBox.Close();
				});
				// Cancelling the warning only closes the message box; the name popup stays open so
				// another name can be entered.
				Main.Instance.MessageBox.SetActionOnButton("btncancel",Language.Get("Cancel"),delegate {
					Main.Instance.MessageBox.Close();
				});
			}
			else
			{
				DoCreateMap(createmapgo,popup);
			}
		};
		popup.OnCancel = delegate {
			popup.Close();
			GameObject.Destroy(createmapgo);
		};

		popup.Show();
	}

	private void DoCreateMap(GameObject createmapgo,NewMapPopup popup)
	{
		// The editor page is created on first use and kept on Main, so later maps reuse it.
		if(Main.Instance.Mapeditorpage == null)
			Main.Instance.Mapeditorpage = new MapEditorPage();
		
		Main.Instance.Mapeditorpage.NewMap(popup.MapName.ToLower(),popup.MapWidth,popup.MapHeight);
		// The new, empty map is saved right away, so it exists in CustomMaps before the editor
		// opens.
		Dictionary<string,object> mapdico = Main.Instance.Mapeditorpage.SaveMap();
		CustomMaps.Instance.SaveMap(popup.MapName.ToLower(),mapdico);

		popup.Close();

		Main.Instance.GoToPage(Main.Instance.Mapeditorpage,PageTransitionType.Immediate);

		GameObject.Destroy(createmapgo);
	}
	
	
	protected class MapItem : ScrollItem
	{
		public float width;
		public float height;
		public string mapname;
		public string author;
		
		public FSliceSprite bg;
		public FDFontLabel labelmapname;
		
		public override Bounds2D Bounds {
			get {
				return new Bounds2D(this.x,this.y,this.x + this.width,this.y + this.height);
			}
		}
	}

	

	protected void CreateMapItem(string mapname)
	{
		MapItem mapitem = new MapItem();
		// At SpriteScale 1, the 620x165 item holds a 600x145 background offset by 10, leaving a
		// 10-unit border all round.
		mapitem.width = 620*Main.Instance.SpriteScale;
		mapitem.height = 165*Main.Instance.SpriteScale;
		mapitem.mapname = mapname;
		

		mapitem.bg = new FSliceSprite("slice4.png",600*Main.Instance.SpriteScale,145*Main.Instance.SpriteScale,50,50,50,50);;
		mapitem.bg.x = 10;
		mapitem.bg.y = 10;
		mapitem.bg.anchorX = 0;
		mapitem.bg.anchorY =0;

		mapitem.labelmapname = new FDFontLabel(Main.Instance.AlternateFont, mapname.Clamp(20,"..."), 24*Main.Instance.FontScale);
		mapitem.labelmapname.anchorX =0;
		mapitem.labelmapname.anchorY=0.5f;
		mapitem.labelmapname.x = 50;
		// The label is centered vertically at two thirds of the item height, e.g. 110 of 165.
		mapitem.labelmapname.y = 2*mapitem.height/3;
		mapitem.labelmapname.alignment = FLabelAlignment.Left;

		mapitem.AddChild(mapitem.bg);
		mapitem.AddChild(mapitem.labelmapname);

		mapitem.ontouchup = delegate {	
			OnMapClick(mapname);
		};
		mapitem.ontouchdown = delegate {
			mapitem.bg.ChangeElement("slice5.png");
		};
		mapitem.ontouchcancel = delegate {
		};
		
		listmaps.AddChild(mapitem);
	}

	protected void OnMapClick(string mapname)
	{
		Dictionary<string,object> mapdico = CustomMaps.Instance.GetMap(mapname);
			
		if(Main.Instance.Mapeditorpage == null)
			Main.Instance.Mapeditorpage = new MapEditorPage();
		
		Main.Instance.Mapeditorpage.LoadMap(mapdico);
			
		Main.Instance.GoToPage(Main.Instance.Mapeditorpage,PageTransitionType.Immediate);
		
		
	}

	protected void RefreshMapList()
	{
		listmaps.Clear();

		Dictionary<string,object> dico = new Dictionary<string, object>();

		// The request is asynchronous; the loop below builds items from maps already stored, and
		// the list is rebuilt once the fetched maps are stored.
		Main.Instance.SendJsonRequest("getmaps",dico,delegate(Webrequest.RequestStatus status, string response, object data) {
			if(status == Webrequest.RequestStatus.RequestSucceeded)
			{
				Dictionary<string,object> response_dico = data as Dictionary<string,object>;

				if(response_dico.ContainsKey("maps"))
				{
					Dictionary<string,object> maps_dico = response_dico.GetFieldValue<Dictionary<string,object>>("maps");

					foreach(KeyValuePair<string,object> kv in maps_dico)
					{
						// Server maps replace cached ones with the same lower-case name; cached
						// maps missing from the reply are kept.
						CustomMaps.Instance.SetMap(kv.Key.ToLower(),kv.Value as Dictionary<string,object>);
					}
				}
				

				CustomMaps.Instance.Save();

				// Cleared again because the loop below has already added items from the cache,
				// which would otherwise appear twice.
				listmaps.Clear();
				foreach(KeyValuePair<string, object> kv in CustomMaps.Instance.Maps)
				{
					CreateMapItem(kv.Key);
				}
			}
		});

		// Shows the cached maps at once, before the reply arrives.
		foreach(KeyValuePair<string, object> kv in CustomMaps.Instance.Maps)
		{
			CreateMapItem(kv.Key);
		}
	}

	override public void HandleAddedToStage()
	{
		base.HandleAddedToStage ();

		// Refreshing on every entry means that returning from the editor shows the maps saved
		// there.
		RefreshMapList();

		EventManager.Instance.OnBack += OnBtnBack;
	}
	
	override public void HandleRemovedFromStage()
	{
		EventManager.Instance.OnBack -= OnBtnBack;
		base.HandleRemovedFromStage ();
	}
}

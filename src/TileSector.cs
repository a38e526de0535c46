/*
 * PathNode holds per-node search scratch data: parent, move count, distance, f/g/h scores,
 * open/closed flags and weight, with three reset methods of different scope. TileSector adds grid
 * coordinates, a terrain type, two sector ids, unit and building references, and a highlight
 * sprite. Highlighting attaches that sprite as a child and can register the sector in a static
 * list, whose alpha TileMap pulses on each logic step.
 */
using System.Collections.Generic;
using UnityEngine;

//-------------------------------------------------------------
public class PathNode : FContainer
{
	public PathNode()
	{

	}

	public float f { get; set; }
	public float g { get; set; }
	public float h { get; set; }

	public bool closed { get; set; }
	public bool opened { get; set; }

	public TileSector parent { get; set; }

	public int Moves { get; set; }

	public int Distance { get; set; }

	public float Weight { get; set; }

	/// <summary>
	/// Clears only the movement fields; Distance -1 is the unvisited mark that TileMap.VisitSectors
	/// relies on.
	/// </summary>
	public void ResetMoveData()
	{
		parent = null;
		Moves = -1;
		Distance = -1;
	}

	public void ResetPathData()
	{
		parent = null;
		Moves = -1;
		Distance = -1;
		closed = false;
		opened = false;
		f = 0f;
		g = 0f;
		h = 0f;
	}

	public void ResetWeightsData()
	{
		Weight = 1f;
	}
}

//-------------------------------------------------------------
//the world is made of tiles, implemented as sectors.
public class TileSector : PathNode
{
	protected TileMap map;
	protected int mapx;
	protected int mapy;

	protected GameObject unit;

	protected GameObject building;

	protected SectorType sectortype;
	protected SectorID sectorid;

	protected FSprite highlightsprite;

	/// <summary>
	/// NumSectorIDs means the sector has no secondary id.
	/// </summary>
	protected SectorID sectorid2 = SectorID.NumSectorIDs;

	/// <summary>
	/// The position is the grid coordinate times map.TileSize, so the map's tile size must be final
	/// first. The one-tile highlight sprite is created once here and reused.
	/// </summary>
	public TileSector(TileMap _map, int _x, int _y)
	{
		map = _map;

		mapx = _x;
		mapy = _y;

		x = _x * map.TileSize;
		y = _y * map.TileSize;

		highlightsprite = SpriteManager.Instance.CreateSprite<FSprite>("highlighttile.png");

		highlightsprite.color = highlightcolor;

		highlightsprite.width = map.TileSize;
		highlightsprite.height = map.TileSize;

	}

	public static Color highlightcolor = new Color(1f, 1f, 1f);

	public static List<TileSector> highlightedsectors = new List<TileSector>();

	protected static bool lockhighlight = false;
	public static bool Lockhighlight
	{
		get
		{
			return lockhighlight;
		}
		set
		{
			lockhighlight = value;
		}
	}

	/// <summary>
	/// Exact, case-sensitive match on the enum names; returns NumSectorTypes when none matches.
	/// </summary>
	public static SectorType GetSectorTypeFromName(string sectortypename)
	{
		for (int i = 0; i < (int)SectorType.NumSectorTypes; i++)
		{
			SectorType sectortype = (SectorType)(i);
			if (sectortype.ToString() == sectortypename)
			{
				return sectortype;
			}
		}
		return SectorType.NumSectorTypes;
	}

	public SectorType Sectortype
	{
		get
		{
			return sectortype;
		}
		set
		{
			sectortype = value;
		}
	}

	public SectorID SectorId
	{
		get
		{
			return sectorid;
		}
		set
		{
			sectorid = value;
		}
	}

	public SectorID SectorId2
	{
		get
		{
			return sectorid2;
		}
		set
		{
			sectorid2 = value;
		}
	}

	public GameObject Unit
	{
		get
		{
			return unit;
		}
		set
		{
			unit = value;
		}
	}

	public GameObject Building
	{
		get
		{
			return building;
		}
		set
		{
			building = value;
		}
	}

	public int MapX
	{
		get
		{
			return mapx;
		}
	}

	public int MapY
	{
		get
		{
			return mapy;
		}
	}

	public Vector2 MapPos
	{
		get
		{
			return new Vector2(MapX, MapY);
		}
	}

	public bool IsHighlighted
	{
		get
		{
			return (highlightsprite.container != null);
		}
	}

	public float HightlightAlpha
	{
		get
		{
			return highlightsprite.alpha;
		}
		set
		{
			highlightsprite.alpha = value;
		}
	}

	public void SetHighLightColor(Color c)
	{
		highlightsprite.color = c;
	}

	/// <summary>
	/// Does nothing when the sector is already highlighted or the lock is set; the sector joins the
	/// pulsing list only when Data.animatehighlight is on.
	/// </summary>
	public void Hightlight()
	{
		if (!IsHighlighted && !lockhighlight)
		{
			AddChild(highlightsprite);

			if (Data.animatehighlight)
			{
				highlightedsectors.Add(this);
			}
		}
	}

	public void UnHighlight()
	{
		if (IsHighlighted)
		{
			RemoveChild(highlightsprite);
			// List.Remove simply returns false when the sector was never registered.
			highlightedsectors.Remove(this);
		}
	}
}

// Stand-in for Futile's entry point (Futile, FutileParams): the stage, screen, touch and atlas managers, and the per-frame touch dispatch and redraw.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class FutileParams
{
	public Vector2 origin;
	public Color backgroundColor;
	public bool shouldLerpToNearestResolutionLevel;
	internal float displayScale = 1;
	internal string suffix;

	/// <summary>
	/// The orientation flags are ignored here, while Futile's FutileParams keeps them to decide
	/// which screen orientations the app allows.
	/// </summary>
	public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown = false) { }

	// The game adds one level, the screen's (960): the last one added is used.
	public void AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		// maxLength and resourceScale are ignored here, while Futile keeps every added level and
		// picks one by comparing the screen's longer side with each maxLength.
		this.displayScale = displayScale;
		suffix = resourceSuffix;
	}
}

public class Futile : MonoBehaviour
{
	static Futile _instance;
	static FStage _stage;
	static FScreen _screen;
	static FTouchManager _touchManager;
	static FAtlasManager _atlasManager;
	static int _checkedFrame = -1;

	public static string resourceSuffix = "LD";
	public static float displayScaleInverse = 1;
	public static bool shouldRemoveAtlasElementFileExtensions = true;
	public bool shouldTrackNodesInRXProfiler;
	public GameObject CameraHolder;

	public static Futile instance { get { Ensure(); return _instance; } }
	public static FStage stage { get { Ensure(); return _stage; } }
	public static FScreen screen { get { Ensure(); return _screen; } }
	public static FTouchManager touchManager { get { Ensure(); return _touchManager; } }
	public static FAtlasManager atlasManager { get { Ensure(); return _atlasManager; } }

	// Made on first use, and made again after EngineLoop.Reset forgot the scene.
	static void Ensure()
	{
		int frame = EngineLoop.FrameCount;
		if (_instance != null && frame == _checkedFrame && frame != 0) return;
		_checkedFrame = frame;
		if (_instance != null && GameObject.Find("Futile") == _instance.gameObject) return;
		_stage = new FStage();
		_screen = new FScreen();
		_touchManager = new FTouchManager();
		_atlasManager = new FAtlasManager();
		resourceSuffix = "LD";
		_instance = new GameObject("Futile").AddComponent<Futile>();
		_instance.CameraHolder = new GameObject("Camera");
		_instance.CameraHolder.AddComponent<Camera>();
	}

	public void Init(FutileParams p)
	{
		// Only the scale, suffix, origin and background colour are taken from the params, and
		// shouldLerpToNearestResolutionLevel is never read.
		displayScaleInverse = 1 / p.displayScale;
		resourceSuffix = p.suffix ?? resourceSuffix;
		_screen.originX = p.origin.x;
		_screen.originY = p.origin.y;
		CameraHolder.GetComponent<Camera>().backgroundColor = p.backgroundColor;
	}

	// Each frame: the queued touches (with fresh depths if the tree changed), then the redraw pass numbering depths.
	void Update()
	{
		if (this != _instance) return;
		if (_touchManager.HasQueuedTouches && _stage.depthsDirty) _stage.Redraw(false, true);
		_touchManager.Update();
		FSpeechBubbleManager.Step(Time.deltaTime);
		_stage.Redraw(false, true);
	}

	// One line per visible node on the stage, in draw order: kind, element name or text, stage position and size.
	public static List<string> DescribeStage()
	{
		// This is not a Futile API. The player's screen command prints its lines.
		List<string> lines = new List<string>();
		Describe(stage, lines);
		return lines;
	}

	static void Describe(FContainer parent, List<string> lines)
	{
		foreach (FNode node in parent.children.ToArray())
		{
			if (!node.isVisible) continue;
			string what = "";
			Rect r = new Rect();
			if (node is FLabel) { what = ((FLabel)node).text; r = ((FLabel)node).textRect; }
			else if (node is FButton) { FButton b = (FButton)node; what = b.sprite.element.name; r = b.sprite.textureRect; }
			else if (node is FFacetElementNode && ((FFacetElementNode)node).element != null)
			{
				what = ((FFacetElementNode)node).element.name;
				if (node is FSprite) r = ((FSprite)node).textureRect;
			}
			FMatrix m = node.GetFullMatrix();
			Vector2 p = m.Transform(Vector2.zero);
			Vector2 bottomLeft = m.Transform(new Vector2(r.xMin, r.yMin)), bottomRight = m.Transform(new Vector2(r.xMax, r.yMin));
			Vector2 topLeft = m.Transform(new Vector2(r.xMin, r.yMax)), topRight = m.Transform(new Vector2(r.xMax, r.yMax));
			float w = Mathf.Max(Mathf.Max(bottomLeft.x, bottomRight.x), Mathf.Max(topLeft.x, topRight.x)) - Mathf.Min(Mathf.Min(bottomLeft.x, bottomRight.x), Mathf.Min(topLeft.x, topRight.x));
			float h = Mathf.Max(Mathf.Max(bottomLeft.y, bottomRight.y), Mathf.Max(topLeft.y, topRight.y)) - Mathf.Min(Mathf.Min(bottomLeft.y, bottomRight.y), Mathf.Min(topLeft.y, topRight.y));
			lines.Add(node.GetType().Name + " \"" + (what ?? "").Replace("\n", "\\n") + "\" x=" + F(p.x) + " y=" + F(p.y) + " w=" + F(w) + " h=" + F(h));
			if (node is FContainer) Describe((FContainer)node, lines);
		}
	}

	static string F(float v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }
}

// Sounds play nothing; the mute flag and volume are kept.
public static class FSoundManager
{
	public static bool isMuted;
	public static float volume = 1;

	public static void PlaySound(string name) { }

	/// <summary>
	/// Futile's FSoundManager loads the clip from the game's resources, while here any name gives a
	/// new, empty clip that carries only that name.
	/// </summary>
	public static AudioClip GetAudioClip(string name) { return new AudioClip { name = name }; }
}

public static class RXRandom
{
	static readonly System.Random random = new System.Random();

	public static float Range(float low, float high) { return low + (float)random.NextDouble() * (high - low); }
	public static int Range(int low, int high) { return high <= low ? low : random.Next(low, high); }
}

public static class FutileUnityExtensions
{
	public static Color CloneWithMultipliedAlpha(this Color c, float alpha) { return new Color(c.r, c.g, c.b, c.a * alpha); }

	public static Rect CloneWithExpansion(this Rect r, float e) { return new Rect(r.x - e, r.y - e, r.width + 2 * e, r.height + 2 * e); }
}

// Namespaces the scripts import but use nothing from.
namespace FutilePackCore { internal static class NamespaceMarker { } }
namespace FuturePortPackCore { internal static class NamespaceMarker { } }
namespace FutileParticle { internal static class NamespaceMarker { } }

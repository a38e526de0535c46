// Stand-in for Futile's FAtlas, FAtlasElement and FAtlasManager: element names and sizes read from the placeholder lists in Resources/Atlases (no pixels).
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class FAtlasElement
{
	public string name;
	public FAtlas atlas;
	public Rect uvRect;
	public Vector2 sourceSize;
	public Vector2 sourcePixelSize;
}

public class FAtlas
{
	public string name;
	public List<FAtlasElement> elements = new List<FAtlasElement>();
	public Vector2 textureSize;
	public Texture texture;

	// Lays the elements side by side in an imaginary texture, so uv rectangles and the texture size are consistent.
	internal FAtlas(string name, List<KeyValuePair<string, Vector2>> sizes)
	{
		this.name = name;
		float totalWidth = 0, maxHeight = 1;
		foreach (KeyValuePair<string, Vector2> s in sizes) { totalWidth += s.Value.x; maxHeight = Mathf.Max(maxHeight, s.Value.y); }
		textureSize = new Vector2(Mathf.Max(1, totalWidth), maxHeight);
		texture = new Texture2D((int)textureSize.x, (int)textureSize.y);
		float left = 0;
		foreach (KeyValuePair<string, Vector2> s in sizes)
		{
			FAtlasElement e = new FAtlasElement { name = s.Key, atlas = this, sourceSize = s.Value, sourcePixelSize = s.Value };
			e.uvRect = new Rect(left / textureSize.x, 0, s.Value.x / textureSize.x, s.Value.y / textureSize.y);
			left += s.Value.x;
			elements.Add(e);
		}
	}
}

public class FAtlasManager
{
	public List<FAtlas> Atlases = new List<FAtlas>();
	readonly Dictionary<string, FAtlasElement> _elementsByName = new Dictionary<string, FAtlasElement>();
	readonly Dictionary<string, FAtlasElement> _placeholders = new Dictionary<string, FAtlasElement>();

	public bool DoesContainAtlas(string name) { return Atlases.Exists(a => a.name == name); }

	// Null when no loaded atlas has the element.
	public FAtlasElement GetElementWithName(string name)
	{
		FAtlasElement e;
		// Futile's own lookup throws for an unknown name; this one gives null.
		return name != null && _elementsByName.TryGetValue(name, out e) ? e : null;
	}

	// The element, or (logged) a 1 x 1 placeholder of that name.
	internal FAtlasElement GetElementOrPlaceholder(string name)
	{
		FAtlasElement e = GetElementWithName(name);
		if (e != null) return e;
		string key = name ?? "";
		if (!_placeholders.TryGetValue(key, out e))
		{
			Debug.Log("Futile: no atlas element named '" + name + "', using a 1x1 placeholder");
			List<KeyValuePair<string, Vector2>> one = new List<KeyValuePair<string, Vector2>> { new KeyValuePair<string, Vector2>(key, Vector2.one) };
			e = _placeholders[key] = new FAtlas("placeholder", one).elements[0];
		}
		return e;
	}

	// Reads the text asset `name`: one element a line, "<elementName> <width> <height>".
	public void LoadAtlas(string name)
	{
		if (DoesContainAtlas(name)) return;
		Dictionary<string, Vector2> sizes = ReadSizes(name);
		if (sizes == null) { Debug.Log("Futile: no atlas list " + name); return; }
		AddAtlas(new FAtlas(name, new List<KeyValuePair<string, Vector2>>(sizes)));
	}

	// One element `name` sized by its line in "Atlases/images", else 960 x 640.
	public void LoadImage(string name)
	{
		if (DoesContainAtlas(name)) return;
		Dictionary<string, Vector2> sizes = ReadSizes("Atlases/images");
		Vector2 size;
		if (sizes == null || !sizes.TryGetValue(name, out size)) size = new Vector2(960, 640);
		AddAtlas(new FAtlas(name, new List<KeyValuePair<string, Vector2>> { new KeyValuePair<string, Vector2>(name, size) }));
	}

	public void LoadAtlasFromTexture(string name, Texture texture)
	{
		if (DoesContainAtlas(name)) return;
		Vector2 size = texture != null ? new Vector2(Mathf.Max(1, texture.width), Mathf.Max(1, texture.height)) : Vector2.one;
		FAtlas atlas = new FAtlas(name, new List<KeyValuePair<string, Vector2>> { new KeyValuePair<string, Vector2>(name, size) });
		if (texture != null) atlas.texture = texture;
		AddAtlas(atlas);
	}

	void AddAtlas(FAtlas atlas)
	{
		Atlases.Add(atlas);
		foreach (FAtlasElement e in atlas.elements)
			if (!_elementsByName.ContainsKey(e.name)) _elementsByName[e.name] = e;
	}

	static Dictionary<string, Vector2> ReadSizes(string assetName)
	{
		TextAsset asset = Resources.Load<TextAsset>(assetName);
		if (asset == null) return null;
		Dictionary<string, Vector2> sizes = new Dictionary<string, Vector2>();
		foreach (string raw in asset.text.Split('\n'))
		{
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			string[] fields = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
			float width, height;
			if (fields.Length < 3 || !float.TryParse(fields[fields.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out width)
				|| !float.TryParse(fields[fields.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out height))
			{
				Debug.Log("Futile: bad line in " + assetName + ": " + line);
				continue;
			}
			string elementName = string.Join(" ", fields, 0, fields.Length - 2);
			if (!sizes.ContainsKey(elementName)) sizes[elementName] = new Vector2(width, height);
		}
		return sizes;
	}
}

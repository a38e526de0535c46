// Stand-in for Futile's FLabel, FLabelAlignment and FTextParams: text with a size estimated from the font size (0.5 x size per character, size per line).
using UnityEngine;

public enum FLabelAlignment { Center, Left, Right }

public class FTextParams
{
	public float kerningOffset;
	public float lineHeightOffset;
}

public class FLabel : FFacetElementNode
{
	string _text;
	protected float _fontSize = 32;
	readonly FTextParams _textParams;
	public Color color;
	public float anchorX = 0.5f, anchorY = 0.5f;

	public FLabel(string fontName, string text, FTextParams textParams = null)
	{
		_text = text ?? "";
		_textParams = textParams ?? new FTextParams();
	}

	public string text { get { return _text; } set { _text = value ?? ""; } }

	// Setting the alignment moves the horizontal anchor (left 0, centre 0.5, right 1).
	public FLabelAlignment alignment { set { anchorX = value == FLabelAlignment.Left ? 0 : value == FLabelAlignment.Right ? 1 : 0.5f; } }

	// The text's local bounds, unscaled.
	public Rect textRect
	{
		get
		{
			string[] lines = _text.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			float w = 0.5f * _fontSize * longest + _textParams.kerningOffset * Mathf.Max(0, longest - 1);
			float h = (_fontSize + _textParams.lineHeightOffset) * lines.Length;
			return new Rect(-anchorX * w, -anchorY * h, w, h);
		}
	}
}

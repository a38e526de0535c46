// Stand-in for the Futile add-ons FPseudoHtmlText (tags stripped, words wrapped to the width) and FSpeechBubble/FSpeechBubbleManager (content in a box above the pointed spot, pop and fade-out).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public enum PseudoHtmlTextAlign { Left, CENTER }

public class FPseudoHtmlText : FContainer
{
	readonly FDFontLabel _label;
	readonly int _fontSize;
	float _maxWidth;

	/// <summary>
	/// lineSpacingDelta and actionsDelegate are ignored in this stub.
	/// </summary>
	public FPseudoHtmlText(string fontName, int fontSize, string text, FTextParams textParams, float maxWidth, PseudoHtmlTextAlign textAlign, float lineSpacingDelta, object actionsDelegate)
	{
		_fontSize = fontSize;
		_maxWidth = maxWidth;
		_label = new FDFontLabel(fontName, "", fontSize, textParams);
		_label.alignment = textAlign == PseudoHtmlTextAlign.Left ? FLabelAlignment.Left : FLabelAlignment.Center;
		AddChild(_label);
		SetText(text);
	}

	public void SetText(string text)
	{
		string plain = Regex.Replace(text ?? "", "<[^>]*>", "");
		// Characters are taken as half the font size wide rather than measured: width 200 at size
		// 20 wraps at 20 characters.
		int perLine = Mathf.Max(1, (int)(_maxWidth / (0.5f * _fontSize)));
		List<string> lines = new List<string>();
		foreach (string para in plain.Split('\n'))
		{
			string line = "";
			foreach (string word in para.Split(' '))
			{
				if (line.Length > 0 && line.Length + 1 + word.Length > perLine) { lines.Add(line); line = word; }
				else line = line.Length > 0 ? line + " " + word : word;
			}
			lines.Add(line);
		}
		_label.text = string.Join("\n", lines);
	}

	public void SetTextAndWidth(string text, float maxWidth)
	{
		_maxWidth = maxWidth;
		SetText(text);
	}
}

public class FSpeechBubble : FContainer
{
	public float width, height;
	internal float fadeTime, fadeLeft, lifeLeft;
}

public class FSpeechBubbleManager
{
	static FSpeechBubbleManager _instance;
	static readonly List<FSpeechBubble> _timed = new List<FSpeechBubble>();

	public Rect defaultVisibleArea = new Rect(0, 0, 960, 640);
	public float defaultContentMarginX = 10, defaultContentMarginY = 10;
	public Color defaultBackgroundColor = Color.white;
	public FContainer defaultContainer;

	public static FSpeechBubbleManager Instance { get { return _instance ?? (_instance = new FSpeechBubbleManager()); } }

	// A bubble of that content size, held for duration seconds (0: until removed).
	public FSpeechBubble Show(FNode content, float width, float height, Vector2 pointTo, float duration = 0)
	{
		FSpeechBubble b = Show(content, width, height, defaultContentMarginX, defaultContentMarginY, pointTo, 10, 10, defaultBackgroundColor, defaultContainer, defaultVisibleArea);
		b.lifeLeft = duration;
		if (duration > 0 && !_timed.Contains(b)) _timed.Add(b);
		return b;
	}

	// The bubble's origin is the pointed spot; its box (content plus margins) sits above it, kept inside visibleArea horizontally.
	public FSpeechBubble Show(FNode content, float width, float height, float marginX, float marginY, Vector2 pointTo, float pointerBaseSize, float pointerLength, Color backgroundColor, FContainer container, Rect visibleArea)
	{
		FSpeechBubble b = new FSpeechBubble { width = width + 2 * marginX, height = height + 2 * marginY };
		b.SetPosition(pointTo);
		float cx = Mathf.Clamp(pointTo.x, visibleArea.xMin + b.width / 2, Mathf.Max(visibleArea.xMin + b.width / 2, visibleArea.xMax - b.width / 2));
		content.SetPosition(cx - pointTo.x, pointerLength + b.height / 2);
		b.AddChild(content);
		if (container != null) container.AddChild(b);
		return b;
	}

	public static void TransitionPop(FSpeechBubble b)
	{
		b.fadeTime = 0;
		b.alpha = 1;
		b.scale = 1;
	}

	// Fades out over the time, then leaves its container.
	public static void TransitionFadeOut(FSpeechBubble b, float time)
	{
		b.fadeTime = b.fadeLeft = Mathf.Max(time, 0.0001f);
		if (!_timed.Contains(b)) _timed.Add(b);
	}

	internal static void Step(float dt)
	{
		foreach (FSpeechBubble b in _timed.ToArray())
		{
			if (b.lifeLeft > 0 && (b.lifeLeft -= dt) <= 0 && b.fadeTime <= 0) b.RemoveFromContainer();
			if (b.fadeTime > 0)
			{
				b.fadeLeft -= dt;
				b.alpha = Mathf.Max(0, b.fadeLeft / b.fadeTime);
				if (b.fadeLeft <= 0) { b.fadeTime = 0; b.RemoveFromContainer(); }
			}
			if (b.fadeTime <= 0 && b.lifeLeft <= 0) _timed.Remove(b);
		}
	}
}

// On-screen log viewer added when the debug console is on: the latest lines that ConsoleLog keeps, newest at the bottom left, in front of the stage while the component lives.
using UnityEngine;

public class InGameLog : MonoBehaviour
{
	protected FContainer container = new FContainer();
	protected FDFontLabel[] labels = new FDFontLabel[8];
	protected int shown;

	//-------------------------------------------------------------
	void Start()
	{
		for (int i = 0; i < labels.Length; i++)
		{
			labels[i] = new FDFontLabel(Main.Instance.AlternateFont, string.Empty, 16);
			labels[i].alignment = FLabelAlignment.Left;
			labels[i].SetPosition(4, 10 + i * 18);
			container.AddChild(labels[i]);
		}
	}

	//-------------------------------------------------------------
	void Update()
	{
		if (ConsoleLog.Instance == null)
			return;
		Futile.stage.AddChild(container);
		// The labels are filled again only when something was logged since the last frame.
		if (ConsoleLog.Instance.Lines.Length == shown)
			return;
		shown = ConsoleLog.Instance.Lines.Length;
		string[] lines = ConsoleLog.Instance.Lines.ToString().TrimEnd('\n').Split('\n');
		for (int i = 0; i < labels.Length; i++)
			labels[i].text = i < lines.Length ? lines[lines.Length - 1 - i] : string.Empty;
	}

	//-------------------------------------------------------------
	void OnDestroy()
	{
		container.RemoveFromContainer();
	}
}

// Stands in for the Facebook SDK's FBResult: the answer of an FB call (Text is the JSON reply, Error is set when it failed).
public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}
}

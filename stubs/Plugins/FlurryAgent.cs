// Stands in for the Flurry analytics plugin's FlurryAgent: records nothing.
public class FlurryAgent
{
	public static readonly FlurryAgent Instance = new FlurryAgent();

	public void onStartSession(string apiKey)
	{
	}
}

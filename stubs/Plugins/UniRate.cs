// Stands in for the UniRate plugin (asks the player to rate the app): there is no store here, so it never prompts.
public class UniRate
{
	public static readonly UniRate Instance = new UniRate();

	public void PromptIfNetworkAvailable()
	{
	}
}

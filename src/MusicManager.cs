// Keeps which music track plays and whether music is muted; the engine stand-in has no sound, so nothing is heard.
public class MusicManager
{
	public bool isMuted;

	protected string current;

	public string MenuMusic { get { return "MenuMusic"; } }
	public string InGameMusic { get { return "InGameMusic"; } }

	//-------------------------------------------------------------
	static MusicManager instance;
	public static MusicManager Instance
	{
		get
		{
			if (instance == null)
				instance = new MusicManager();
			return instance;
		}
	}

	//-------------------------------------------------------------
	// The same track already playing goes on unless restart is asked.
	public void PlayMusic(string music, float volume, bool restart)
	{
		if (music == current && !restart)
			return;
		current = music;
		ConsoleLog.Log("Music: " + music + (isMuted ? " (muted)" : string.Empty));
	}

	//-------------------------------------------------------------
	public void StopMusic()
	{
		current = null;
	}
}

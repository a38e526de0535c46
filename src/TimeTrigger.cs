// One-shot timer: OnEvent fires once, the given number of seconds after Start, counted on EventManager's frame update.
public class TimeTrigger
{
	protected float timer;
	protected bool running;

	public event SimpleDelegate OnEvent;

	//-------------------------------------------------------------
	public void Start(float seconds)
	{
		timer = seconds;
		if (!running)
			EventManager.Instance.Update += Update;
		running = true;
	}

	//-------------------------------------------------------------
	public void Stop()
	{
		if (running)
			EventManager.Instance.Update -= Update;
		running = false;
	}

	//-------------------------------------------------------------
	protected void Update(float dt)
	{
		timer -= dt;
		if (timer > 0)
			return;
		Stop();
		if (OnEvent != null)
			OnEvent();
	}
}

/*
 * Moves its GameObject along a bouncing arc between two points, driven by EventManager's StepLogic
 * ticks. Throw resets progress and subscribes ThrowUpdate. Each bounce covers an equal share of
 * the x/y path while z follows a sine hump. OnThrowFinish fires after the last bounce.
 */
using UnityEngine;

public class ThrowableComponent : MonoBehaviour  {
	
	public event SimpleDelegate OnThrowFinish;

	public Vector3 from, to;
	public float height;
	public float time;
	public int numbounce;

	protected int current_bounce;
	protected float current_time;
	protected float current_height;

	public void OnDisable() {
        EventManager.Instance.StepLogic -= ThrowUpdate;
  	}

	public void Throw(Vector3 from, Vector3 to, float heigth, float time, int numbounce = 1) {
		this.numbounce = numbounce;
		this.from = from;
		this.to = to;
		this.height = heigth;
		// The time is per bounce: a 2-second throw with 2 bounces gives 1 second for each.
		this.time = time / numbounce;

		current_bounce = 0;
		current_time = 0;
		current_height = 0;

        // Removing the handler before adding it keeps a repeated Throw from ticking twice per
        // step.
        EventManager.Instance.StepLogic -= ThrowUpdate;
        EventManager.Instance.StepLogic += ThrowUpdate;
	}

	protected void ThrowUpdate(float dt)
	{
		current_time += dt;
		float coef = Mathf.Clamp01(current_time / time);
		float arc = Mathf.Sin(coef*Mathf.PI);
		// On bounce 1 of 2 at coef 0.5, x and y are 0.75 of the way from `from` to `to`.
		float px = Mathf.Lerp(from.x, to.x, (current_bounce + coef)/numbounce);
		float py = Mathf.Lerp(from.y, to.y, (current_bounce + coef)/numbounce);
		float pz = current_height + height * arc;

		gameObject.transform.position = new Vector3(px, py, pz);

		if (current_time >= time) {
			current_bounce++;
			if (current_bounce < numbounce) {
				// Leftover time carries into the next bounce, and that bounce's hump is half as
				// high.
				current_time -= time;
				height = height/2;
			} else {
                EventManager.Instance.StepLogic -= ThrowUpdate;
                if (OnThrowFinish != null) {
					OnThrowFinish();
				}
			}

		}
	}
}

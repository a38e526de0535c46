/*
 * Calls OnDisableEvent, if anyone subscribed, when Unity destroys this GameObject, through
 * OnDestroy.
 */
using UnityEngine;

public class OnDisableComponent : MonoBehaviour  {

    public SimpleDelegate OnDisableEvent;

	private void Destroy() {
		Destroy(gameObject);
	}

	private void OnDestroy() {
        if (OnDisableEvent != null)  {
            OnDisableEvent();
        }
	}
	
}

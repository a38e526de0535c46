/*
 * Raises OnDestroyEvent, if set, when Unity destroys the GameObject; the private Destroy method
 * destroys the whole GameObject, which leads to that call.
 */
using System;
using UnityEngine;

public class OnDestroyComponent : MonoBehaviour
{
    public SimpleDelegate OnDestroyEvent;

    void Destroy()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (OnDestroyEvent != null)
            OnDestroyEvent();
    }
}

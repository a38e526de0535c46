/*
 * Runs a callback once from the EventManager Update event: Invoker after a countdown measured in
 * frame deltas, KeyPressedInvoker on the first frame any key is held. Each subscribes in its
 * constructor and unsubscribes after running. This happens even when the action throws, because
 * the removal sits in finally and the exception is only logged.
 */
using UnityEngine;
using System;



public class Invoker
{
    protected Action action;
    protected float timer;

    public Invoker(Action action, float timer = 0.0f)
    {
        this.action = action;
        this.timer = timer;
        EventManager.Instance.Update += Update;
    }
    
    protected void Update(float dt)
    {
        // A zero timer still waits for the first Update call, because the check follows the
        // subtraction.
        timer -= dt;
        if (timer <= 0)
        {
            Execute();
        }
    }

    public void Execute()
    {
        try
        {
            action();
        }
        catch(Exception e)
        {
            ConsoleLog.Log("Error invoking action " + e.Message + "\n" + e.StackTrace);
        }
        finally
        {
            EventManager.Instance.Update -= Update;
        }
    }

    public void Cancel()
    {
        EventManager.Instance.Update -= Update;
    }
}

public class KeyPressedInvoker
{
    protected Action action;

    public KeyPressedInvoker(Action action)
    {
        this.action = action;
        EventManager.Instance.Update += Update;
    }

    protected void Update(float dt)
    {
        if (Input.anyKey)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                ConsoleLog.Log("Error invoking action " + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                EventManager.Instance.Update -= Update;
            }
        }
    }
   
}

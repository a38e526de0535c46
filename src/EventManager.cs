/*
 * Central hub for game-wide notifications, reached through the single Instance: events for frame
 * ticks, app background and foreground, profile and message loading, and board, turn and selection
 * actions. Each event is paired with a method that raises it only when a handler is subscribed.
 * The Update event also drives the Invoker helpers, so their callbacks run only while something
 * calls DoUpdate each frame.
 */
using UnityEngine;
using System;

#region Class Declaration
/// <summary>
/// 
/// This is class takes care of general events in the game.
/// 
/// </summary>
class EventManager {
	/// <summary>
	/// Created during static initialization, so Instance is never null and all callers share the
	/// same subscriber lists.
	/// </summary>
	private static EventManager m_eventManager = new EventManager();
	
	public static EventManager Instance {
		get{
			return m_eventManager;
		}
	}
    #endregion

    public delegate void StartTurnDelegate(Team playerteam);
    public delegate void TouchGroundDelegate(int x, int y);

    public event UpdateTickDelegate StepLogic;
    public event UpdateTickDelegate Update;
  
    public event SimpleDelegate OnEnterBackGround;
    public event SimpleDelegate OnEnterForeGround;

    public event SimpleDelegate OnProfileChanged;
    public event SimpleDelegate OnProfileLoaded;
    public event SimpleDelegate OnReceiveMessages;
    public event SimpleDelegate OnFacebookLoaded;

	public event SimpleDelegate OnBoardChanged;
	public event SimpleDelegate OnEndTurn;
    public event StartTurnDelegate OnStartTurn;
    public event ObjectDelegate OnSelectObject;
    public event SimpleDelegate OnUnSelectObject;
    public event TouchGroundDelegate OnTouchGround;
    public event SimpleDelegate OnCapture;
    public event SimpleDelegate OnMove;
    public event SimpleDelegate OnCancel;
    public event SimpleDelegate OnBack;
    public event SimpleDelegate OnFinishMove;

    /// <summary>
    /// Shared selection state, changed only by SelectObject in this class; null means nothing is
    /// selected.
    /// </summary>
    public object SelectedObject;


    public void DoStepLogic(float _fDelta) {
        if (StepLogic != null) {
            StepLogic(_fDelta);
        }
    }

    /// <summary>
    /// Every pending Invoker and KeyPressedInvoker subscribes here, so without this call their
    /// timers and key checks never advance.
    /// </summary>
    public void DoUpdate(float _fDelta) {
        if (Update != null) {
            Update(_fDelta);
        }
    }


    public void EnterBackGround() {
        if (OnEnterBackGround != null) {
            OnEnterBackGround();
        }
    }

    public void EnterForeGround() {
        if (OnEnterForeGround != null) {
            OnEnterForeGround();
        }
    }

    public void ProfileChanged() {
        if (OnProfileChanged != null) {
            OnProfileChanged();
        }
    }

    public void ProfileLoaded() {
        if (OnProfileLoaded != null) {
            OnProfileLoaded();
        }
    }

    public void ReceiveMessages() {
        if (OnReceiveMessages != null) {
            OnReceiveMessages();
        }
    }

    public void FacebookLoaded() {
        if (OnFacebookLoaded != null) {
            OnFacebookLoaded();
        }
    }

	public void BoardChanged()
	{
		if (OnBoardChanged != null) {
			OnBoardChanged();
		}
	}

	public void FinishMove()
	{
		if (OnFinishMove != null) {
			OnFinishMove();
		}
	}

	/// <summary>
	/// OnUnSelectObject fires on every call, before the selection changes. Selecting the current
	/// object again toggles it off, so SelectObject(a) twice leaves SelectedObject null. A
	/// different non-null object is stored and announced through OnSelectObject. Passing null
	/// clears the selection without raising OnSelectObject.
	/// </summary>
	public void SelectObject(object o)
    {
        if (OnUnSelectObject != null) {
            OnUnSelectObject();
            
        }

        if (SelectedObject != o)
        {
            SelectedObject = o;
            if (o != null && OnSelectObject != null)
            {
                OnSelectObject(o);
            }
        }
        else
        {
            SelectedObject = null;
        }
    }

    public void TouchGround(int x, int y)
    {
        if (OnTouchGround != null)
        {
            OnTouchGround(x,y);
        }
    }

    public void StartTurn(Team playerteam)
    {
        if (OnStartTurn != null)
        {
            OnStartTurn(playerteam);
        }

    }
	
	public void EndTurn()
	{
		if (OnEndTurn!= null)
		{
			OnEndTurn();
		}
	}

    public void Capture()
    {
        if (OnCapture != null)
        {
            OnCapture();
        }
    }

    public void Move()
    {
        if (OnMove != null)
        {
            OnMove();
        }
    }

    public void Cancel()
    {
        if (OnCancel != null)
        {
            OnCancel();
        }
    }

    public void Back()
    {
        if (OnBack != null)
        {
            OnBack();
        }
    }

    /// <summary>
    /// The Invoker subscribes to Update in its constructor, so the action runs on the next
    /// DoUpdate; keep the result to call Cancel.
    /// </summary>
    public Invoker InvokeNextFrame(Action action)
    {
        return new Invoker(action);
    }

    /// <summary>
    /// For time 0.5 and deltas of 0.2, the timer goes 0.3, 0.1, -0.1, so the action runs on the
    /// third DoUpdate.
    /// </summary>
    public Invoker InvokeInTime(float time, Action action)
    {
        return new Invoker(action, time);
    }

    /// <summary>
    /// Runs the action once, on the first DoUpdate during which any key or mouse button is held.
    /// </summary>
    public KeyPressedInvoker InvokeOnKeyPressed(Action action)
    {
        return new KeyPressedInvoker(action);
    }

}

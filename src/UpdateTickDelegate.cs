/// <summary>
/// Callback type that takes one float argument, _fDelta, and returns nothing.
/// </summary>
public delegate void UpdateTickDelegate(float _fDelta);

/// <summary>
/// Callback type with no parameters and no return value, so any parameterless void method matches
/// it.
/// </summary>
public delegate void SimpleDelegate();

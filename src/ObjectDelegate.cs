/// <summary>
/// Callback that receives one object (selected object, damaged or captured building, created unit).
/// </summary>
public delegate void ObjectDelegate(object o);

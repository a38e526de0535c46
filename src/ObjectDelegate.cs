// Callback that receives one object (selected object, damaged or captured building, created unit).
public delegate void ObjectDelegate(object o);

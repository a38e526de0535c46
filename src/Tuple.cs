/// <summary>
/// Single-item holder with a settable value.
/// </summary>
public class Tuple<T1>
{
    public Tuple(T1 item1)
    {
        Item1 = item1;
    }

    public T1 Item1 { get; set; }
 
}

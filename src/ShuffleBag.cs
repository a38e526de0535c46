using System.Collections.Generic;

/// <summary>
/// Randomizer used to repeat items less often. The more items of each kind, the less likely it is to repeat.
/// Inspired by Tetris randomaizer and http://answers.unity3d.com/questions/650297/random-loot-with-controlled-repetition.html
/// If you add item on the fly (not on the start) and want that item to show up sooner, maybe you should adjust
/// cursor to proper value.
/// </summary>
public class ShuffleBag<T>
{
    private int cursor;
    private List<T> items = new List<T>();

    public ShuffleBag()
    {
        cursor = 0;
    }

    public System.Collections.Generic.List<T> Items
    {
        get
        {
            return items;
        }
    }

    /// <summary>
    /// Adding several copies raises how often an item comes up. Items added mid-round land after
    /// the cursor and can still be drawn in the current round.
    /// </summary>
    public void Add(T item, uint number = 1)
    {
        for (uint i = 0; i < number; i++)
        {
            items.Add(item);
        }
    }

    public T Next()
    {
        // Range with ints excludes the maximum, so pick falls in [cursor, Count). An empty bag
        // throws on indexing.
        int pick = UnityEngine.Random.Range(cursor, items.Count);
        T value = items[pick];
        // Swapping the pick to cursor marks it as used for this round. Example with 4 items and
        // cursor 1: pick 3, swap slots 3 and 1, cursor becomes 2.
        items[pick] = items[cursor];
        items[cursor] = value;

        cursor++;
        if (cursor == items.Count)
        {
            // Once every slot has been used, a new round starts over the full list.
            cursor = 0;
        }

        return value;
    }
}

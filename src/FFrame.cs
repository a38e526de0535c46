/*
 * Pairs an atlas element with its frame number; the comparer orders frames by ascending index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public struct FFrame
{
    public int index;
    public FAtlasElement element;

    public FFrame(int i, FAtlasElement e)
    {
        index = i;
        element = e;
    }

    public class FFrameComparer : IComparer<FFrame>
    {
        public int Compare(FFrame f1, FFrame f2)
        {
            return f1.index - f2.index;
        }
    }
}

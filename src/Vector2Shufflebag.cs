/*
 * A shuffle bag of Vector2 values, adding nothing to ShuffleBag.
 */
using UnityEngine;
public class Vector2Shufflebag : ShuffleBag<Vector2> {
    public Vector2Shufflebag()
        : base() {

    }
}

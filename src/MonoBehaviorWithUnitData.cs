/*
 * Caches the required sibling UnitDataComponent during Awake and exposes it through a read-only
 * property.
 */
using UnityEngine;

[RequireComponent(typeof(UnitDataComponent))]
public class MonoBehaviorWithUnitData : MonoBehaviour
{
    protected UnitDataComponent unitdata;
    public UnitDataComponent UnitData
    {
        get { return unitdata; }
    }

    public void Awake()
    {
        // UnitData stays null until Awake has run.
        unitdata = gameObject.GetComponent<UnitDataComponent>();
    }
}

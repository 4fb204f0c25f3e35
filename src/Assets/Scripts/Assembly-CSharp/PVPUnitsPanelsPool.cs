/*
 * Pool of unit panels that resets each panel when it is returned.
 */
using UnityEngine;

public class PVPUnitsPanelsPool : ObjectPool<PVPUnitsPanel>
{
    public override void ReturnObject(PVPUnitsPanel t)
    {
        t.Reset();
        base.ReturnObject(t);
    }
}

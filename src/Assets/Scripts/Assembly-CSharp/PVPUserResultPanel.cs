/*
 * Pool of user panels that resets each panel when it is returned.
 */
using UnityEngine;

public class PVPUserPanelsPool : ObjectPool<PVPUserPanel>
{
    public override void ReturnObject(PVPUserPanel t)
    {
        t.CustomReset();
        base.ReturnObject(t);
    }
}

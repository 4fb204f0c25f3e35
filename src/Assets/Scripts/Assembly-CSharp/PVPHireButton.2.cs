/*
 * Pool of hire buttons that clears each button's creature type and data before the button goes
 * back into the pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPHireButtonsPool : ObjectPool<PVPHireButton>
{
    public override void ReturnObject(PVPHireButton t)
    {
        t.SetValue(CreatureTemplate.CreatureType.None, null);
        base.ReturnObject(t);
    }
}

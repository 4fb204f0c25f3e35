using System;
using System.Collections.Generic;
using UnityEngine;

// A bus part on the bus: its layer, its smokes, and for the parts that give shield (windows), the hit points that
// take the shield's damage in battle.
public class CarPartBase : MonoBehaviour
{
    [SerializeField] private CarLayer.LayerType layer;
    [SerializeField] private List<CarPartSmoke> smokes;

    public event Action<CarPartBase> Died = part => { };

    public CarLayer.LayerType Layer
    {
        get { return layer; }
    }

    public IEnumerable<CarPartSmoke> Smokes
    {
        get { return smokes; }
    }

    public OwnedPart OwnedPart { get; private set; }

    public CarPartCategory Category
    {
        get { return OwnedPart.Category; }
    }

    public HealthPoints HP { get; private set; }

    public void Init(OwnedPart ownedPart)
    {
        OwnedPart = ownedPart;
        var info = ownedPart.Info;
        HP = info != null && info.Shield > 0 ? new HealthPoints(info.Shield) : null;
    }

    public bool Attacked(int damage)
    {
        HP.Subtract(damage);
        if (!HP.IsEmpty)
        {
            return false;
        }

        Died(this);
        Destroy(gameObject);
        return true;
    }
}

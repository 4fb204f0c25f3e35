/*
 * Base class for the Facebook components, with empty lifecycle hooks that FacebookManager calls
 * and subclasses override.
 */
using UnityEngine;

public abstract class FbComponent
{
    protected FbComponent() {
    }

    public virtual void Init() {
    }

    public virtual void OnLogin() {
    }

    public virtual void OnLogout() {
    }
}

/*
 * Abstract view component that exposes its serialized PVPMenu as the mediator and requires instant
 * and timed show and hide.
 */
using UnityEngine;

public abstract class ViewColleague : MonoBehaviour
{
    [SerializeField]
    PVPMenu mediator;
    
    protected IViewMediator Mediator
    {
        get { return mediator; }
    }

    public abstract void Show();

    public abstract void Hide();

    public abstract void Show(float duration);
    public abstract void Hide(float duration);
}

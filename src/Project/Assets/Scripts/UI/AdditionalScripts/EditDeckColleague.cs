/*
 * Base component that keeps the edit-deck mediator which subclasses pass to Init.
 */
using UnityEngine;

public class EditDeckColleague : MonoBehaviour
{
    protected IEditDeckMediator Mediator { get; private set; }

    protected void Init(IEditDeckMediator mediator)
    {
        Mediator = mediator;
    }
}

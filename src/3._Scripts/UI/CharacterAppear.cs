/*
 * Plays the common menu-show sound when the character starts appearing and when it starts
 * disappearing, and starts disappearing on a left mouse press while it is active.
 */
using UnityEngine;

public class CharacterAppear : Character
{
	protected override void OnBeginAppearing()
	{
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.MenuShow());
	}

	protected override void OnBeginDisappearing()
	{
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.MenuShow());
    }
	
	private void Update()
	{
		if (this.CurrentState == State.Active && Input.GetMouseButtonDown(0))
		{
			this.BeginDisappearing();
		}
	}
}

/*
 * Walks forward while drifting in depth, bouncing between Z 0 and 92. The starting direction is
 * random. It is exempt from fire disintegration, and it stops walking on death, at the end of the
 * clip or once a melee target is in reach.
 */
using System.Collections;
using UnityEngine;

public class DogBehaviour : ZombieBehaviour
{
	private float moveDirZ = 1;
	
	protected override void CustomZombieInit()
	{
		base.CustomZombieInit();
		
		DenyFireDisintegration = true;
		ChooseRandomDir();
	}
	
	protected override IEnumerator CoWalk()
	{
		BattleUnit.PlayClip(ClipMove);
		
		do
		{
			if (IsDead)
			{
				break;
			}

			if (Targeter.GetMeleeTarget(Target, ExtraMoveX) != null)
			{
				break;
			}

			// moveDirZ is read before CheckDir runs inside the call, so a bounce takes effect on
			// the following step.
			MoveForwardOffsetY(moveDirZ);

			yield return WaitFor.FixedUpdate;
		} while (!BattleUnit.IsClipEnded);
	}
	
	private void ChooseRandomDir()
	{
		if (Random.Range (0, 2) == 0)
			moveDirZ = -1;
		else
			moveDirZ = 1;

	}	
	
	private void CheckDir()
	{
		if (XYZ.z > 92)
		{
			moveDirZ = -1;
		}
		else
		if (XYZ.z < 0)
		{
			moveDirZ = 1;
		}
	}
	
	public void MoveForwardOffsetY(float dirZ)
	{
		if (IsFrozen)
		{
			return;
		}
		
		CheckDir();
		
		// The depth step is a quarter of the X step. A speed of 40 with a 0.02 step gives 0.8 in X
		// and 0.2 in Z.
		float x = Creature.Speed.MoverSpeed * Time.fixedDeltaTime * Targeter.MoveDirectionX;
		float y = Mathf.Abs(x) * dirZ * 0.25f;
		Vector2 xz = new Vector2(XZ.x + x, XZ.y + y);
		XZ = xz;
	}	
	
	protected override void PlayDeathSound()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.DogZombieDeath());
	}
}

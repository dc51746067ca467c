/*
 * A bullet that bounces back after hitting something instead of being destroyed; the force
 * argument is always dropped.
 */
using UnityEngine;

public class SolidifiableBullet : Bullet
{
	protected override void ScheduleDestruction(bool force = false)
	{
		if (!stoppedBecauseSomethingHit)
		{
			base.ScheduleDestruction(false);
		}
		else
		{
			if (!isBouncing)
			{
				Bounce();
			}
		}
	}

	protected override void Bounce()
	{
		// Maximum mass, no remaining life, no damage trigger and no tag make the returning bullet
		// harmless.
		mRigidBody.mass = float.MaxValue;
		isBouncing = true;
		remainingLife = 0f;
		damageOnTrigger.triggerMe = false;
		Shoot(-mDirection, bounceForce, bounceLife);
		this.tag = "Untagged";
	}
}

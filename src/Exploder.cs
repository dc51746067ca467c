/*
 * Plays a delayed explosion. Explode stops the sprite animation and lerps objectToColor from
 * startColor to finalColor over delay seconds, then shows and restarts the explosion animation. As
 * frames play, the damage trigger turns on at damageFirstFrame and off at the clamped last damage
 * frame. objectsToHide are hidden at frameToHideGameObject, and the final frame hides the
 * explosion and destroys objectToDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Exploder : MonoBehaviour, EasySpriteAnimationListener
{
	[Header("Animation")]
	public EasySpriteAnimation spriteAnimation;

	[Header("Damage")]
	
	public DamageOnTrigger damageTrigger;

	[Header("Timing")]
	public float delay = 3;
	public Color startColor = Color.white;
	public Color finalColor = Color.red;

	public int damageFirstFrame = 1;
	public int damageLastFrame = 99;
	public int frameToHideGameObject = 1;

	[Header("Object To Color")]
	public SpriteRenderer objectToColor;
	[Header("Object To Hide")]
	public List<SpriteRenderer> objectsToHide;
	[Header("Object To Destroy")]
	public GameObject objectToDestroy;

	void Start()
	{
        // Without this listener, OnFramePlayed is never called and no damage window opens.
        spriteAnimation.SetListener(this);
	}

	public void Explode()
	{
		spriteAnimation.enabled = false;
		StartCoroutine(DoExplode());
	}

	private IEnumerator DoExplode()
	{
		SpriteRenderer explosion = spriteAnimation.GetRenderer();

		yield return Anims.CancelableLerp(0, 1, delay, true,
			(t) =>
			{
                if (objectToColor)
					objectToColor.color = Color.Lerp(startColor, finalColor, t);
				return false;
			});
		explosion.enabled = true;
		spriteAnimation.Reset();
        spriteAnimation.enabled = true;
	}

	public void OnFramePlayed(int frameIndex)
	{
		if (frameIndex == damageFirstFrame)
		{
			damageTrigger.triggerMe = true;
		}
		else if (frameIndex == RealDamageLastFrame())
		{
			damageTrigger.triggerMe = false;
		}
		if (frameIndex == spriteAnimation.frameCount - 1)
		{
			spriteAnimation.GetRenderer().enabled = false;
			if (objectToDestroy)
			{
                Destroy(objectToDestroy);
			}
		}
		if (frameIndex == frameToHideGameObject)
		{
			foreach (SpriteRenderer spriteToHide in objectsToHide)
			{
				spriteToHide.enabled = false;
			}
		}
	}

	private int RealDamageLastFrame()
	{
		// Clamps to the last frame: for example, 99 on a 12-frame animation becomes 11.
		return Math.Min(damageLastFrame, spriteAnimation.frameCount - 1);
	}
}

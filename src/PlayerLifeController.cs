/*
 * Player-specific health that mirrors current and total values into PersistentManager. It starts
 * from the saved values whenever a total was stored. On top of the base life controller it adds
 * parrying, short invincibility, recoil, death and faint-and-revive. Faint starts Revive, which
 * waits for the camera's eye shutter to close, moves the player to the checkpoint, and finally
 * calls ReactivateEverything to clear the faint and dead flags and, optionally, restore movement.
 */
using System.Collections;
using UnityEngine;

public class PlayerLifeController : BasicLifeController {

	public bool isInvicible;
	public float invicibilityTime = 0.7f;

	private HeartsAnimations heartsAnimations;
	public AudioClip newHeartAudioClip;
	private AudioSource audioSource;

	protected override Pair<float, int> StartHealthValues()
	{
		var pm = PersistentManager.instance;
		// A stored total of zero means nothing was saved, so the base defaults are used.
		if (pm.totalHealth == 0) {
			return base.StartHealthValues();
		}
		return new Pair<float, int>(pm.currentHealth, pm.totalHealth);
	}

	protected override void Start()
	{
		base.Start();
		heartsAnimations = SceneUI.instance().playerHearts;
	}

	override public void UpdateValues(float newCurrent, int newTotal, bool animate = true)
	{
		base.UpdateValues(newCurrent, newTotal, animate);
		// Every update is written through, so health carries over in PersistentManager.
		PersistentManager.instance.currentHealth = current;
		PersistentManager.instance.totalHealth = total;
	}
	/// <param name="damage">snaga udarca</param>
	/// <param name="direction">normla vektora udarca</param>
	/// <param name="isParryable">da li je moguće zadat recoil udarcu</param>
	/// <param name="invicibility">pokreće koutin vracanja iz invincibilityTime</param>
	public override bool Damage(float damage, Vector3 direction, bool isParryable, bool invicibility, DamageType damageType)
	{
		// A parryable hit during the spin animation is deflected with a splash toward the hit
		// direction and deals no damage. Otherwise invincibility is checked before the spin is
		// interrupted, so a hit blocked by invincibility leaves the spin running.
		if (Globals.Player.mana.isSpinAnimationGoing() & isParryable)
		{
			Debug.Log("parried!");
			Globals.Player.mana.SplashAnimation(direction);
			return false;
		}
		if (isInvicible)
		{
			return false;
		}
		if(Globals.Player.mana.isSpinAnimationGoing())
		{
			Globals.Player.mana.InterruptSpinning();
		}
		DoDamage(damage, damageType);
		DoRecoil(direction);
        if (invicibility)
        {
            // Sets isInvicible for invicibilityTime seconds through a coroutine on this component.
            InvicibilityCoolDown();
        }
        return true;
	}

	private void InvicibilityCoolDown()
	{
		StartCoroutine(DoInvicibilityCoolDown(invicibilityTime));
	}

	private IEnumerator DoInvicibilityCoolDown(float invicibilityTime)
	{
		isInvicible = true;
		yield return new WaitForSeconds(invicibilityTime);
		isInvicible = false;
	}

	/// <summary>recoil na uspješan udarac</summary>
	private void DoRecoil(Vector3 direction)
	{
		// A direction shorter than about 0.1 skips the shake, the recoil and the facing change.
		if (((Vector2)direction).isZero(delta: .1f))
			return;

		Globals.CameraManager.Shake(2);

		if (Recoil > 0)
		{
			// Pushes the player Recoil units along the hit direction and turns them to face
			// against it. With no recoil, the player faces down instead.
			Globals.Player.body.MovePosition(transform.position + direction.normalized * Recoil);
			Globals.Player.move.lastMeaningfulDirection = (-direction.normalized);

		}
		else
		{
			Globals.Player.move.lastMeaningfulDirection = Vector2.down;
		}
		Globals.Player.move.SetAnimationSpeed(10);



	}

	/// <summary> Zove dijelove koji znaju što učinit s playerom na smrt </summary>
	public override void Die()
	{
		// Makes Die run once until ReactivateEverything clears isDead.
		if (Globals.Player.isDead)
			return;
		Globals.Player.isDead = true;
		Globals.Player.animator.SetBool("Dead", true);
		Globals.Player.body.velocity = Vector3.zero;
		Globals.Player.grid.ExitGrid();
		GameOverController.GetInstance().Show();
	}

	public void Faint(Vector3 checkPoint, bool reallowMovement, System.Action onRevive = null)
	{
		Globals.Player.move.AllowMovement = false;
		Globals.Player.isFaint = true;
		Globals.Player.animator.SetBool("Dead", true);
		Globals.Player.body.velocity = Vector3.zero;
		StartCoroutine(Revive(checkPoint, reallowMovement, onRevive));
	}

	private IEnumerator Revive(Vector3 checkPoint, bool reallowMovement = false, System.Action onRevive = null)
	{
		var shutter = Camera.main.GetComponent<EyesShutter>();
		// onRevive runs while the screen is shut, before the eye opens and the player is moved to
		// the checkpoint.
		yield return shutter.WaitTilClosed();
		onRevive?.Invoke();
		shutter.OpenEye();
		this.transform.position = checkPoint;
		Globals.Player.animator.SetBool("Dead", false);
		yield return new WaitForSeconds(.5f);
		// The flag is inverted into ignoreMovement, so movement comes back half a second after
		// reviving only when reallowMovement is true.
		ReactivateEverything(!reallowMovement);
	}

	public void IncreaseTotal(int quantity = 1, AudioClip sound = null)
	{
		PlaySound(newHeartAudioClip);
		Utils.ExecuteDelayed(() => {
			// After half a second, total grows by quantity and current is set to the new total, so
			// a new heart also heals fully. For example, 2.5 of 3 with quantity 1 becomes 4 of 4.
			this.UpdateValues(this.total + quantity, this.total + quantity);
			ReactivateEverything();
		}, this, .5f);
	}

	public void PlaySound(AudioClip clip)
	{
		if (audioSource == null)
			audioSource = GetComponent<AudioSource>();
		AudioManager.PlaySFX(clip, audioSource, AudioManager.VOLUME_OPTION.USE_AUDIOSOURCE_AS_IS);
	}

	/// <param name="animated">do zvukova false</param>
	public void Refill(int quantity = 99, AudioClip sound = null, bool animated = false)
	{
		// Capped at total: with current 2, total 5 and the default quantity of 99, the new value
		// is 5. The non-animated path animates the hearts only when a sound is given.
		var newCurrent = System.Math.Min(this.current + quantity, this.total);
		if (!animated)
		{
			this.UpdateValues(newCurrent, total, animate: sound != null);
		}
		else
		{
			heartsAnimations.AnimatedUpdateValues(this.current, newCurrent, this.total);
		}

		ReactivateEverything();
	}

	public void Cure(float value)
	{
		// Adds value to current and keeps total as it is.
		this.UpdateValues(this.current + value, total);
		ReactivateEverything();
	}

	internal void ReactivateEverything(bool ignoreMovement = false)
	{
		Globals.Player.isFaint = false;
		Globals.Player.isDead = false;
		if (!ignoreMovement)
			Globals.Player.move.AllowMovement = true;
		Globals.Player.animator.SetBool("Idle", true);
		Globals.Player.animator.SetBool("Dead", false);
	}

    /// <summary>
    /// Starts closing the eye and then faints. Revive waits on that same shutter before moving the
    /// player.
    /// </summary>
    internal void ImpactAndFaint(Vector3 checkPoint, bool reallowMovement, System.Action onRevive = null)
    {
		Globals.CameraManager.Shake(3);
		PlayHitSound();
        Camera.main.GetComponent<EyesShutter>().ShutEye();
		Faint(checkPoint, reallowMovement, onRevive);

    }
}

/*
 * Tracks a float health value against a whole number of hearts and shows it on an array of UI
 * heart images, each drawn full, half or empty. Start takes its values from StartHealthValues,
 * which subclasses can override. Each damage call goes through DoDamage, which tints the sprite on
 * fire damage, fires the "Hit" trigger, may play a hit sound and then passes the reduced health to
 * UpdateValues. UpdateValues clamps health to the total, redraws the hearts, animates hearts added
 * beyond the old total and calls Die once health reaches zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BasicLifeController : MonoBehaviour {

    [Header("UI")]

    public Image[] hearts;
    public Sprite Empty;
    public Sprite Half;
    public Sprite Full;

	[Header("Values")]

    [Range(0, 10)] public int total = 5;
    [Range(0, 10)] public float current = 5;

    [Header("Other")]
    public float Recoil;
    public AudioClip hitSound;
    protected Animator animator;
    protected AudioSource source;
    protected SpriteRenderer renderer;


    public float overrideVolume = -1;
    private int pendingVolumeRestores;
    private float ogVolume;

    protected virtual Pair<float, int> StartHealthValues() {
        return new Pair<float, int>(current, total);
    }

    protected virtual void Start() {
        UpdateValues(StartHealthValues().first, StartHealthValues().second);
        animator = GetComponent<Animator>();
        source = GetComponent<AudioSource>();
        renderer = GetComponent<SpriteRenderer>();
    }

    public virtual void UpdateValues(float newCurrent, int newTotal, bool animate = true) {
        // Health can never exceed the new total; for example (7, 5) becomes (5, 5).
        newCurrent = Math.Min(newCurrent, newTotal);

        // The old total is kept before it is overwritten, so hearts added by a larger total can be
        // found and animated below.
        float oldTotal = total;
        current = newCurrent;
        total = newTotal;

        for (int i = 0; i < hearts.Length; i++) {

            int hpIndex = i+1;
            // Hearts past the total are hidden, so hearts.Length caps the total that can be shown.
            if (hpIndex > total) {
                hearts[i].enabled = false;
                continue;
            }
            hearts[i].enabled = true;

            // A heart is drawn half when health reaches more than 0.48 into its slot. With health
            // 2.5, heart 3 gives 2.02 > 2 and is drawn half. With health 2.4 it gives 1.92 and is
            // drawn empty.
            if (hpIndex > current && current-0.48f > hpIndex - 1)
            {
                hearts[i].sprite = Half;
            }
            else if (hpIndex > current)
                hearts[i].sprite = Empty;
            else
            {
                hearts[i].sprite = Full;
            }

            if (hpIndex > oldTotal && animate)
                AnimateNewHeart(hearts[i]);
        }

        // Die runs on every update at or below zero, so later damage after death calls it again.
        if (current <= 0) {
            Die();
        }
    }

    private void AnimateNewHeart(Image image) {
        EasySpriteAnimation eAnim = image.GetComponent<EasySpriteAnimation>();
        if (eAnim) {
            image.sprite = eAnim.sprites[0];
            eAnim.playOnStart = true;
            eAnim.Reset();
            eAnim.enabled = true;
            eAnim.loop = false;
        }
    }

    public bool Damage(float damage) {
        return Damage(damage, Vector3.zero, false, false, DamageType.Blunt);
    }

    public virtual bool Damage(float damage, Vector3 direction, bool isParryable, bool invicibilityTime, DamageType damageType) {
        DoDamage(damage, damageType);
        return true;
    }

    public virtual void Die() {

    }
    protected virtual void DoDamage(float damage, DamageType damageType) {
        if(damageType == DamageType.Fire) {
            Anims.Tint(this, renderer, Color.red, 0.3f, 0.2f);
        }
        if (animator != null)
            animator.SetTrigger("Hit");

        // The sound depends on health before this hit, so a hit on an already empty bar makes no
        // sound.
        if(current > 0 && source != null && hitSound != null)
        PlayHitSound();
        // Health is floored at zero before the redraw.
        UpdateValues(Mathf.Max(0, this.current - damage), total);
    }

    protected void PlayHitSound() {

        // Volume is restored after the clip length; with overlapping hits the first one keeps the
        // original volume and the last restore puts it back.
        if (overrideVolume >= 0) {
            // Only the first of several overlapping hits saves the original volume; later hits
            // just raise the counter.
            if (pendingVolumeRestores++ == 0) ogVolume = source.volume;
            source.volume = overrideVolume;
        }
        source.PlayOneShot(hitSound);

        if (overrideVolume >= 0) {
            Utils.ExecuteDelayed(() => {
                if (--pendingVolumeRestores == 0) source.volume = ogVolume;
            }, this, hitSound.length);
        }
    }
}

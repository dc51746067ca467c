/*
 * Spawns a hidden bullet at startPoint under the spawn parent and configures it. With charge on,
 * it plays a charge sound and fires after chargeTime; otherwise it fires at once. Firing tells the
 * single listener, shows the bullet, plays the shot sound and launches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Shooter : MonoBehaviour, IVariableReferencer
{
    [Header("Bullet")]
    public Bullet bullet;
    public GameObject target;
    public float offset = 90f;
    public float shootableLife = 1f;
    public Transform startPoint;
    public Direction defaultDirection = Direction.Down;
    public List<Collider2D> ignorableColliders = new List<Collider2D>();

    public AudioClip shootSound;
    public bool overrideParriability = true;
    public bool parryable = true;
    public bool playSound = true;
    /// <summary>
    /// When set, bullets spawn one level above the spawn parent.
    /// </summary>
    public bool parentisizeMore;
    public float speed = 30;
    public bool overrideBulletSortingLayer = false;
    [UnityToolbag.SortingLayer]
    public int newBulletSortingLayer = 0;

    [Header("Charge")]
    public bool withCharge = true;
    public float chargeTime = 0.5f;
    public bool playChargeSound = true;

    [Header("Variable")]
    public string IncreaseVarCount;

    AudioSource mAudioSource;

    Transform newParent;

    private Action<GameObject> listener;

    void Start()
    {
        mAudioSource = GetComponent<AudioSource>();
        // The spawn parent defaults to this object's parent. A SetSpawnParent call made before
        // Start is overwritten here.
        newParent = transform.parent;
    }

    public void SetSpawnParent(Transform spawnParent)
    {
        newParent = spawnParent;
    }

	internal void SetListener(Action<GameObject> onShot)
	{
		this.listener = onShot;
	}

	public void Shoot()
    {
        // With parentisizeMore the bullet goes under the spawn parent's own parent.
        Transform spawnParent = parentisizeMore ? newParent.parent : newParent;

        // Passing true keeps world position; the position is set from startPoint right after.
        Bullet newBullet = Instantiate(bullet, spawnParent, true);
        newBullet.setVisibile(false);
        newBullet.shooter = gameObject;
        // The list is assigned by reference, so every bullet shares this shooter's list.
        newBullet.ignorableColliders = ignorableColliders;
        newBullet.transform.position = startPoint.position;
        // Without overrideParriability the bullet keeps the parryable value from its prefab.
        if (overrideParriability) newBullet.parryable = parryable;


        if (withCharge)
        {
            if (playSound && playChargeSound && mAudioSource)
                SoundAtlas.instance().Play(SoundAtlas.instance().CrabRecoil, mAudioSource);
            StartCoroutine(ShootDelayed(newBullet, chargeTime));
        }
        else FullShoot(newBullet);
    }
    
    IEnumerator ShootDelayed(Bullet obj, float chargeTime)
    {
        yield return new WaitForSeconds(chargeTime);
        FullShoot(obj);
    }

    void FullShoot(Bullet obj) {
        // The listener gets the bullet when it fires, not when it spawns. SetListener keeps only
        // one listener and replaces any earlier one.
        listener?.Invoke(obj.gameObject);

        obj.setVisibile(true);

        if (playSound && mAudioSource)
            SoundAtlas.instance().Play(shootSound ?? SoundAtlas.instance().CrabShoot, mAudioSource);

        obj.SetIncreaseVarCount(IncreaseVarCount);
        
        if (overrideBulletSortingLayer) obj.SetSortingLayer(newBulletSortingLayer);
        
        // The launch direction is defaultDirection rotated by offset − 90, so the default offset
        // of 90 shoots straight along defaultDirection.
        obj.Shoot(target, (defaultDirection.ToVector2().Rotate(offset - 90)), speed, shootableLife);
    }
	/// <summary>
	/// Reports the IncreaseVarCount variable that fired bullets receive.
	/// </summary>
	public List<VariableReference> GetVariableReferences() {
	    var ret = new List<VariableReference>();
	    VariablesVisualizer.AddPlainVariableToList(ret, IncreaseVarCount, this);
	    return ret;
	}
}

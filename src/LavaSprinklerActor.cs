/*
 * Rotating lava sprinkler. Solidifying snaps its rotation, gives the stream the solid colour and
 * speed, scales it up, applies the solid collider settings and stops trigger damage. Desolidifying
 * restarts rotation and restores the liquid values captured in Init. SwapEmission toggles the
 * stream, its damage and the main collider, but only while the sprinkler is liquid.
 */
using System.Collections.Generic;
using UnityEngine;

public class LavaSprinklerActor : SolidifiableActor
{
    // When solid
    [Header("Sprinkler Base")]
    public Rotator rotator;
    public float snapRotator = 30;
    public float scaleOnSolidfication = 1.1f;
    /// <summary>
    /// Replaced in Init by the object's x scale; ChangeScale writes the same value to x and y.
    /// </summary>
    private float scaleWhenLiquid=1;

    [Header("Stream")]
    public ParticleSystem stream;
        // Variables
    public ParticleSystem.MinMaxGradient colorWhenSolid;
    public float speedWhenSolid;
    public LavaSprinklerActor twinSprinklerStream;

    [Header("When Solid")]
    [Header("Colliders")]
    public List<Collider2D> collidersWhenSolid;
    /// <summary>
    /// Enabled state given to every collider in collidersWhenSolid on Solidify; Desolidify only
    /// applies the liquid list with its own value.
    /// </summary>
    public bool collidersSolidValue;

    // When Desolidified
    [Header("When Desolidified")]
    public List<Collider2D> collidersWhenLiquid;
    public bool collidersLiquidValue;
        //Variables
    private ParticleSystem.MinMaxGradient colorWhenLiquid;
    private float speedWhenLiquid;
    private float currentRotationRate;
    private Collider2D mainCollider;
    private DamageOnTrigger damage;

    // --- Functions ---
    protected override void Init()
    {
        base.Init();
        // The liquid colour, speed and scale are captured before any solidification, so Desolidify
        // can restore them.
        colorWhenLiquid = stream.colorOverLifetime.color;
        speedWhenLiquid = stream.main.simulationSpeed;
        scaleWhenLiquid = transform.localScale.x;

        damage = GetComponent<DamageOnTrigger>();
        mainCollider = GetComponent<Collider2D>();
    }

    private void SetColliders(List<Collider2D> colliders, bool value)
    {
        foreach (var item in colliders)
        {
            item.enabled = value;
        }
    }

    public override void Desolidify()
    {
        rotator.isRotating = true;
        ChangeSprinkler(stream, colorWhenLiquid, speedWhenLiquid);
        // With liquid scale 2 and factor 1.1, the sprinkler shrinks from 2.2 back to 2 over 0.2
        // seconds.
        ChangeScale(scaleOnSolidfication*scaleWhenLiquid, scaleWhenLiquid);
        SetColliders(collidersWhenLiquid, collidersLiquidValue);
        if(damage)
            damage.triggerMe = true;
    }

    private void ChangeScale(float from, float to)
    {
        StartCoroutine(Anims.Lerp(from, to, 0.2f, true, 
                                (valueLerp)=>
                                {
                                    // Only x and y are animated; z is forced to 1.
                                    transform.localScale = new Vector3(valueLerp, valueLerp, 1);
                                })
                    );
    }

    private void ChangeSprinkler(ParticleSystem sprinkler, ParticleSystem.MinMaxGradient color, float speed)
    {
        // ParticleSystem modules are handles, so assigning through these copies changes the live
        // system.
        var colorOverLifeTime = sprinkler.colorOverLifetime;
        var main = sprinkler.main;

        colorOverLifeTime.color = color;
        main.simulationSpeed = speed;
    }

    /// <summary>
    /// No gradual visual change: the sprinkler switches state only when Solidify runs.
    /// </summary>
    public override void Solidification(float t)
    {
        
    }

    public override void Solidify()
    {
        // Stops rotating at the nearest multiple of snapRotator degrees, 30 by default.
        rotator.PauseNearestMultiple(snapRotator, true);
        ChangeSprinkler(stream, colorWhenSolid, speedWhenSolid);
        ChangeScale(scaleWhenLiquid, scaleOnSolidfication*scaleWhenLiquid);
        SetColliders(collidersWhenSolid, collidersSolidValue);
        if(damage)
            damage.triggerMe = false;
    }

    public void SwapEmission()
    {
        // Ignored while solid, so emission stays as it was when the sprinkler solidified.
        if(isSolid())
            return;
        var emission = stream.emission;
        // Damage and the main collider follow the new emission state; turning emission off
        // disables both.
        var newValue = !emission.enabled;
        emission.enabled = newValue;
        if(damage)
            damage.triggerMe = newValue;
        if(mainCollider)
            mainCollider.enabled = newValue;
    }
}

/*
 * A boss state that fires bulletCount shots and drops a rock for each at a precomputed spawn
 * point. Each shot starts a fall coroutine that fades in a shadow, spawns a rock above the point,
 * lets it fall onto the shadow and then explodes it. Spawn points are generated once per start and
 * consumed in order, one per rock. The state ends itself after the last shot, and the renderers of
 * rocks exploded by then are faded out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class CoolGuy_Volcanic_RockSpit : CoolGuyVolcanicState
{
    [Header("Rock Spit - Shooter")]
    public Shooter shooter;
    public Bullet bullet;

    [Header("Rock Spit - Timing")]
    public int bulletCount= 10;
    public float bulletInterval= 0.5f;
    public float shootToFallInterval= 0.5f;
    public float startShootingAfter = 0.5f;
    public float waitAfterLastBullet = 0.5f;
    /// <summary>
    /// Offset added to the spawn point where the rock starts falling, e.g. (0, 10) starts it ten
    /// units above.
    /// </summary>
    public Vector2 bulletHeight= new Vector2(0f, 10f);

    [Header("Rock Spit - Spawn")]
    public Collider2D spawnArea;
    public float spawnMinDistance;
    
    [Header("Rock Spit - Fall")]
    public float RockFallTime= 1f;
    public AnimationCurve RockFallCurve= AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public float RockDamageTriggerDistance= 0.5f;
    public Color ColorWhenTrigger= Color.red;
    
    [Header("Rock Spit - Shadow")]
    public GameObject Shadow;
    public float ShadowMaxAlpha= 0.7f;
    public float ShadowFadeInTime= 0.3f;
    public Vector2 ShadowSize= new Vector2(1, 1);
    public Vector2 ShadowOffset= Vector2.zero;
    
    private List<Vector2> spawnPoints = new();
    private List<SpriteRenderer> rocksToKill = new();


    public override void StateStart()
    {
        base.StateStart();
        rocksToKill = new List<SpriteRenderer>();
        shooter.bullet = bullet;
        spawnPoints = GenerateSpawnPoints();

        StartCoroutine(ShootAll());
    }

    public override bool StateUpdate()
    {
        // Always reports running; the end comes from ShootAll calling StateEnd, not from the
        // TimeState timer.
        return true;
    }

    private IEnumerator ShootAll()
    {
        yield return new WaitForSeconds(startShootingAfter);
        
        // With the defaults, 0.5 seconds before the first shot, ten shots each followed by 0.5
        // seconds, and a 0.5 second tail end the state 6 seconds after start.
        for (int i = 0; i < bulletCount; i++)
        {
            Shoot();
            yield return new WaitForSeconds(bulletInterval);
        }

        yield return new WaitForSeconds(waitAfterLastBullet);
        StateEnd();
    }

    public override void StateEnd()
    {
        base.StateEnd();
        
        // Only rocks that have already exploded are listed. Null entries are skipped because
        // exploded objects may already be destroyed. Rocks of this run that explode later fade
        // as they explode, since the list is replaced here.
        foreach (SpriteRenderer rock in rocksToKill)
            if (rock != null)
                Anims.ChangeAlpha(this, rock, rock.color.a, 0f, 0.2f, 0f, true, true);
        rocksToKill = new List<SpriteRenderer>();
    }


    private void Shoot()
    {
        shooter.Shoot();
        StartCoroutine(Fall());
    }

    private IEnumerator Fall()
    {
        // The list of the run that shot this rock.
        List<SpriteRenderer> runRocks = rocksToKill;
        yield return new WaitForSeconds(shootToFallInterval);
   
        // Each fall takes the first remaining point; GenerateSpawnPoints asks for bulletCount
        // points, one per shot.
        Vector2 pos= spawnPoints[0];
        spawnPoints.RemoveAt(0);
        
        //Setup shadow
        GameObject shadow = FadeIntoExistance(Shadow, pos+ShadowOffset, ShadowMaxAlpha, ShadowFadeInTime, 0f);
        shadow.transform.localScale = ShadowSize;
        
        //Setup projectile
        GameObject rockGO = Instantiate(this.bullet.gameObject, pos+bulletHeight, Quaternion.Euler(0, 0, -90));
        var bullet= rockGO.GetComponent<Bullet>();
        bullet.defaultBulletDamageBehaviour = false;

        StartCoroutine(Anims.ProjectileFall(rockGO, shadow, pos, RockFallTime, false, RockFallCurve, RockDamageTriggerDistance, 0f, 0f, null, handleOnExplode));

        void handleOnExplode()
        {
            // The shadow is parented to the rock and listed for the exploder to hide, so it
            // follows the rock and vanishes with the explosion.
            shadow.transform.parent = rockGO.transform;
            Exploder exploder = rockGO.GetComponentInChildren<Exploder>();
            exploder.objectsToHide.Add(shadow.GetComponent<SpriteRenderer>());
            exploder.Explode();
                
            // Renderers are collected after the explosion so StateEnd can fade them out; once
            // their run has ended they fade out at once.
            if (runRocks == rocksToKill)
                rocksToKill.AddRange(rockGO.GetComponentsInChildren<SpriteRenderer>());
            else
                foreach (SpriteRenderer rock in rockGO.GetComponentsInChildren<SpriteRenderer>())
                    Anims.ChangeAlpha(this, rock, rock.color.a, 0f, 0.2f, 0f, true, true);
        }
    }

    private List<Vector2> GenerateSpawnPoints()
    {
        return Utils.GenerateSpawnPoints(bulletCount, bulletCount, spawnMinDistance, spawnArea);
    }
}

/*
 * Starts the fire particles and a rotation trigger when the animation reaches fireStartFrameId;
 * ending the state stops the particles.
 */
using UnityEngine;

public class CoolGuy_Volcanic_LavaRiver : CoolGuyVolcanicState
{
    [Header("LavaRiver")]
    public ParticleSystem fire; 
    public Animator fireAnimator;
    public int fireStartFrameId;

    public float animDefaultDuration = 1;
    public float animDesiredDuration = 1;

    public override void OnFramePlayed(int id)
    {
        if(id == fireStartFrameId)
        {
            // start fire
            fire.Play();
            Debug.Log("Fire");

            // Start Rotation
            fireAnimator.speed = animDefaultDuration / animDesiredDuration;
            fireAnimator.SetTrigger("StartRotate");
        }
    }

    public override void StateEnd()
    {
        base.StateEnd();
        fire.Stop();
    }
}

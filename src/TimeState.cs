/*
 * Timed state: StateUpdate adds frame time until transitionDuration is reached, then ends the
 * state.
 */
using UnityEngine;

public class TimeState : BaseState
{
    [Header("Time")]
    public float transitionDuration;
    private float currentTimer;
    
    public override void StateStart()
    {
        Debug.Log("Started: "+gameObject.name);
        currentTimer = 0;
    }

    public override bool StateUpdate()
    {
        // The check comes before adding time, so a duration of 0 ends on the first update.
        if (currentTimer >= transitionDuration) // Si se cumple el tiempo
        {
            StateEnd();
            return false; // Se termina
        }

        currentTimer += Time.deltaTime;
        return true;
    }
}

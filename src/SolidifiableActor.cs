/*
 * Base for actors that solidify after being acted on for totSecondsToSolidify seconds in total.
 * Each Act subtracts the frame time and reports progress through Solidification; reaching zero
 * marks the actor solid, disables it, runs Solidify and sets the optional variable. Unless
 * neverDesolidifyBack is set, BasicDesolidify runs timeToDesolidify seconds later, resetting the
 * timer and running Desolidify.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SolidifiableActor : DistanceActor, IVariableReferencer
{
    [Header("Timing")]
    public float totSecondsToSolidify=1;
    protected float secondsToSolidify;
    public float timeToDesolidify = 30;
    public bool neverDesolidifyBack;

    [Header("Variables")]
    public string onSolidificationTurnVariable;
    public bool variableValue = true;
    public bool invertValueOnDesolidification = true;
    protected bool _isSolid=false;

    public abstract void Solidification(float t);
    public abstract void Solidify(); // Actual Actions
    public abstract void Desolidify();
    public bool isSolid()
    {
        return _isSolid;
    }

    protected override void Init()
    {
        base.Init();
        secondsToSolidify = totSecondsToSolidify;
    }

    public override bool Act()
    {
        // Solidifying disables the component, so Act returns false until BasicDesolidify
        // re-enables it.
        if(!enabled)
            return false;
        // Progress carries over between Acts, because the timer is reset only in Init and
        // BasicDesolidify.
        secondsToSolidify -= Time.deltaTime;
        if (secondsToSolidify <= 0)
        {
            secondsToSolidify = 0;
            _isSolid = true;
            enabled=false;
            Solidify();
            SetVar(variableValue);

            if(!neverDesolidifyBack)
                Utils.ExecuteDelayed(BasicDesolidify, this, timeToDesolidify);
        }
        else
        {
            // With a total of 1 second and 0.25 remaining, t is 1 - 0.25 = 0.75.
            Solidification(1 - (secondsToSolidify / totSecondsToSolidify));
        }
        return true;
    }

    private void SetVar(bool value)
    {
        if(!Utils.IsEmpty(onSolidificationTurnVariable))
            Globals.Variables.SetBool(onSolidificationTurnVariable, value);
    }

    public void BasicDesolidify()
    {
        secondsToSolidify = totSecondsToSolidify;
        enabled=true;
        _isSolid = false;
        // The variable flips to the opposite value only when invertValueOnDesolidification is set;
        // otherwise it keeps its solid value.
        if(invertValueOnDesolidification)
            SetVar(!variableValue);
        Desolidify();
    }

    public List<VariableReference> GetVariableReferences()
    {
        var list = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(list, onSolidificationTurnVariable, this);

        return list;
    }
}

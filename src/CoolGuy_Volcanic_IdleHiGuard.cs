/*
 * On state start, stores a roll from 1 to 3 in the FSM variable "roll", and lists that variable
 * for the variables visualizer.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

public class CoolGuy_Volcanic_IdleHiGuard : CoolGuyVolcanicState,IVariableReferencer
{
    public int forceRollTo = -1;

    public override void StateStart()
    {
        base.StateStart();
        var selected = UnityEngine.Random.Range(1, 4);
        // Any forceRollTo of 1 or more replaces the random roll; the default of -1 keeps it
        // random.
        int toSet = forceRollTo < 1 ? selected : forceRollTo;
        this.FSMController.Variables.SetVarObject("roll", toSet);
    }

    public List<VariableReference> GetVariableReferences()
    {
        List<VariableReference> references = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(references, "roll", this);
        return references;
    }
}

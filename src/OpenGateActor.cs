/*
 * Gate that opens on Act when condition is empty or evaluates true. The door slides up and its
 * shadow slides down by yOffset over openingDuration, the door collider turns off at once, and
 * turnFlag, if set, becomes true. turnFlag is also the variable it reports as a reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpenGateActor : DistanceActor, IVariableReferencer
{
    public float yOffset = 5;
    public float openingDuration = 5f;
    public ActionType Type;
    public string condition;
    public string turnFlag;
    
    public GameObject gateDoor;
    public GameObject gateDoorShadow;

    
    
    private void Awake()
    {
        ActionType = this.Type;
    }

    public override bool Act()
    {
        // Act returns true even when the condition fails, so the interaction still counts as
        // handled.
        if(condition.Equals("") || Globals.Variables.CalcBool(condition))
        {
            OpenGate();
        }

        return true;
    }

    public void OpenGate()
    {
        // Start positions are captured once, so each lerp step is offset from the origin rather
        // than adding up.
        var ogDoorPos = (Vector2)gateDoor.transform.position;
        var ogShadowPos = (Vector2)gateDoorShadow.transform.position;

        StartCoroutine(Anims.Lerp(0, yOffset, openingDuration, true, 
                                    (t)=> 
                                    { 
                                        gateDoor.transform.position = ogDoorPos + new Vector2(0, t);
                                        gateDoorShadow.transform.position = ogShadowPos + new Vector2(0, -t);
                                    }));

        // The collider is disabled immediately, so the path clears before the slide finishes.
        gateDoor.GetComponent<Collider2D>().enabled = false;
        if(!turnFlag.Equals(""))
            Globals.Variables.SetBool(turnFlag, true);
    }

    public List<VariableReference> GetVariableReferences()
    {
        var list = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(list, turnFlag, this);
        return list;
    }
}

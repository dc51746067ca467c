/*
 * Stair that opens on Act when the player is on layer 0 at or above its height. It sets a
 * stair_open_ variable keyed by objId, activates stairsWhenOpen and deactivates its own object.
 */
using System.Collections.Generic;
using UnityEngine;

public class StairActor : DistanceActor, IVariableReferencer
{
    public GameObject stairsWhenOpen;
    protected bool isOpened = false;
    private string objId;

    // --- Functions ---
    protected override void Init()
    {
        base.Init();
        ActionType = ActionType.Click;
        // objId is private and not serialized, so it takes the parent object's name here, which
        // requires a parent.
        if(objId == null || objId.Trim().Equals(""))
            objId = transform.parent.gameObject.name;
    }

    public override bool Act()
    {
        if(isOpened)
            return false;

        // The player counts as higher when their y is at least the actor's y, so equal heights
        // pass.
        var isHigherThanPlayer = Globals.Player.transform.position.y >=  transform.position.y;
        var isOnfloor = Globals.Player.OnLayer(0);
        if (isHigherThanPlayer && isOnfloor)
        {
            Open();
            return true;
        }
        return false;
    }

    public virtual void Open()
    {
        isOpened = true;
        Globals.Variables.SetBool("stair_open_"+objId, true);
        stairsWhenOpen.SetActive(true);
        // Deactivating its own object ends any further interaction with this stair.
        gameObject.SetActive(false);
    }

    public List<VariableReference> GetVariableReferences()
    {
        var list = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(list, "stair_open_"+objId, this);
        return list;
    }
}

/*
 * Records where each listed object starts on Awake; Reset moves them back in list order, calls
 * Reset on all their Resettable components, and then sets two global variables. One flag is shared
 * by all resetters and marks that any reset happened; the other is named after this GameObject and
 * is cleared on reset. GetVariableReferences reports both names to VariablesVisualizer.
 */
using System.Collections.Generic;
using UnityEngine;

public class Resetter : MonoBehaviour, ResettableTrigger, IVariableReferencer
{

    public List<GameObject> objects;

    public static string AnyResetterUsedDesertVarName = "AnyResetterUsedDesert";
    public static string DidResettablesChangeVarNamePrefix = "DidResettablesChange";

    private List<Vector3> positions = new List<Vector3>();

    /// <summary>
    /// The name includes the GameObject name, so resetters on objects with the same name share one
    /// flag.
    /// </summary>
    public string DidResettablesChangeVarName()
    {
        return DidResettablesChangeVarNamePrefix + gameObject.name;
    }

    /// <summary>
    /// Resets never happen automatically; only a direct Reset call triggers one.
    /// </summary>
    public Resettable.WHEN WhenShouldTriggerReset()
    {
        return Resettable.WHEN.ONLY_MANUALLY;
    }

    private void Awake()
    {
        foreach (var obj in objects)
        {
            this.positions.Add(obj.transform.position.AsV2());
        }
    }

    public void Reset() {
        int i = 0;
        foreach (var obj in objects)
        {
            // Positions are matched by index, so objects must keep the order and count it had at
            // Awake.
            obj.transform.position = this.positions[i];
            foreach (var resettable in obj.GetComponents<Resettable>()) {
                if (resettable != null)
                    resettable.Reset();
            }
            i++;
        }
        Globals.Variables.SetBool(AnyResetterUsedDesertVarName, true);
        SetDidResettablesChangeVar(false);
        Logger.Log("Resetter Used: " + gameObject.name);
    }

    public void SetDidResettablesChangeVar(bool value) {
        Globals.Variables.SetBool(DidResettablesChangeVarName(), value);
    }
    public List<VariableReference> GetVariableReferences()
    {
        var list = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(list, AnyResetterUsedDesertVarName, this);
        VariablesVisualizer.AddPlainVariableToList(list, DidResettablesChangeVarName(), this);
        return list;
    }
}

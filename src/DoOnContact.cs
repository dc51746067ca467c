/*
 * Runs one response when the player touches this object: it can set a named boolean in
 * Globals.Variables, then invokes the Do event, and can switch itself and its collider off. The
 * trigger flag picks which contact counts, trigger entries or solid collisions, never both.
 * GetVariableReferences reports the variable name to VariablesVisualizer.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoOnContact : MonoBehaviour, IVariableReferencer
{
    public bool trigger;

	[Header("Variable")]
    public string turnVariableNamed;
    public bool toValue;

    public UnityEngine.Events.UnityEvent Do;

    public bool disableWhenHit;

    void OnTriggerEnter2D(Collider2D other)
    {
        // Trigger entries count only in trigger mode; OnCollisionEnter2D does the opposite check.
        if (!trigger) return;
        if (Utils.PlayerFromCollision(other) == false) return;

        DoTheThing();
    }


    void OnCollisionEnter2D(Collision2D other)
    {
        if (trigger) return;
        if (Utils.PlayerFromCollision(other.collider) == false) return;

        DoTheThing();
    }

    void DoTheThing() {
		if (turnVariableNamed != "") {
			Globals.Variables.SetBool(turnVariableNamed, toValue);
		}

        Do.Invoke();

        // Turning off the collider as well stops further contact messages from reaching this
        // object.
        if (disableWhenHit) {
            enabled = false;
            GetComponent<Collider2D>().enabled = false;
        }

    }

    #region IVariableReferencer
    public List<VariableReference> GetVariableReferences()
    {
        var variableReferences = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(variableReferences, turnVariableNamed, this);

        return variableReferences;
    }
    #endregion
}

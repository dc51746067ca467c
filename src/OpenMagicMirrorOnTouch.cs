/*
 * Opens the magic mirror dialogue when the player enters this object's 2D trigger, and can record
 * that in a global bool so it happens only once. When globalVarName is set, the first entry sets
 * that variable to true and later entries are ignored. When the name is blank, every entry reopens
 * the dialogue. The component also draws its collider in the editor and reports the variable name
 * to the variables visualizer.
 */
using FlowCanvas;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake must run in the editor as well, because OnDrawGizmos relies on mCollider being set there.
/// </summary>
[ExecuteInEditMode]
public class OpenMagicMirrorOnTouch : MonoBehaviour, IVariableReferencer
{
    private MagicMirrorController mirrorController;
    private Collider2D mCollider;
    [Header("Global Var to check AND to set (to true)")]
    public string globalVarName;

    private void Awake()
    {
        mirrorController = FindObjectOfType<MagicMirrorController>();
        mCollider = GetComponent<Collider2D>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("Player") && CheckIfShouldExecute())
        {
            mirrorController.ForceOpenMirrorDialogue();
            SetGlobalVariable();
        }
    }

    private bool CheckIfShouldExecute()
    {
        if (string.IsNullOrEmpty(globalVarName) || string.IsNullOrWhiteSpace(globalVarName))
            return true;

        return Globals.Variables.GetBool(globalVarName) == false;
    }

    private void SetGlobalVariable()
    {
        if (!string.IsNullOrEmpty(globalVarName))
        {
            Globals.Variables.SetBool(globalVarName, true);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        float min_x = 10000;
        float max_x = -10000;
        float max_y = -10000;
        float min_y = 10000;

        // The ±10000 start values make the rectangle match the collider bounds, clamped to that
        // range.
        min_x = Mathf.Min(mCollider.bounds.min.x, min_x);
        min_y = Mathf.Min(mCollider.bounds.min.y, min_y);
        max_y = Mathf.Max(mCollider.bounds.max.y, max_y);
        max_x = Mathf.Max(mCollider.bounds.max.x, max_x);

        DrawGizmo.SmudgedRectangle(min_x, max_x, max_y, min_y, 0.1f);
    }

    public List<VariableReference> GetVariableReferences()
    {
        var variableReferences = new List<VariableReference>();

        VariablesVisualizer.AddPlainVariableToList(variableReferences, globalVarName, this);

        return variableReferences;
    }
}

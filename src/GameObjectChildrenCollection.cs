/*
 * Shows at most one child at a time: each condition pairs a child with a variable test, and
 * RefreshState enables the child of the first condition that holds and disables every other listed
 * child. Start links conditions lacking a child to children in hierarchy order, registers the
 * dialogue collections found below, and runs the first refresh. Switching a child can also switch
 * its 2D colliders and its EventActors, and the condition parameters are reported as variable
 * references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectChildrenCollection : MonoBehaviour, IVariableReferencer
{

    [Serializable]
    public class ChildrenCondition
    {
        public GameObject child;
        public ConditionType type;
        public string parameter;

        [Tooltip("If true, uses `CalcBool` to check the value, for example parsing `variable==1` as a boolean." +
                  "If false, it will just check for the variable name, and if checks for the boolean value")]
        public bool usesExpression= false;
        
        [Tooltip("If true, if the child is an EventActor it is Unregistered and Registered by this component.")]
        public bool shouldBeRegisteredAsEventOnlyWhenActive= true;

        internal bool IsTrue()
        {
            // The [name] placeholder becomes the child's name and the result is stored back into
            // parameter, so later calls and GetVariableReferences see the substituted text.
            parameter = parameter.Replace("[name]", child.name);
            
            switch (type)
            {
                case ConditionType.ParamIsTrue:
                    return usesExpression ? Globals.Variables.CalcBool(parameter) : Globals.Variables.GetBool(parameter);
                
                case ConditionType.ParamIsFalse:
                    return usesExpression ? !Globals.Variables.CalcBool(parameter) :!Globals.Variables.GetBool(parameter);
                
                // Any other condition type logs the variables for the child and counts as true.
                default:
                    Utils.LogVars(child.name);
                    return true;
            }
        }
    }

    public List<ChildrenCondition> conditions = new List<ChildrenCondition>();
    public bool disableCollidersOnDisabledChildren = true;
    private GameObject[] children;

    private void Start()
    {
        children = new GameObject[transform.childCount];

        int i = 0;
        // Only direct children are collected, in hierarchy order.
        foreach (Transform child in transform)
        {
            if (child != transform)
            {
                children[i] = child.gameObject;
                i++;
            }
        }

        for (int i2 = 0; i2 < conditions.Count; i2++)
        {
            if (conditions[i2].child == null)
            {
                // Conditions match children by index, e.g. condition 2 without a child takes the
                // third child; children set explicitly are kept.
                if (i2 < children.Length)
                {
                    conditions[i2].child = children[i2];
                }
                else
                {
                    Debug.LogError("Condition " + i2 + " has no child linked and there aren't enough children to automatically link!");
                }
            }
        }

        RegisterAllDialogueCollections();
        RefreshState();
    }

    public void RefreshState()
    {
        bool oneChildIsEnabled = false;

        foreach (var conditionB in conditions)
        {
            // Once one child is enabled, all later conditions are disabled without evaluating
            // IsTrue, so list order sets priority.
            if (oneChildIsEnabled || !conditionB.IsTrue())
            {
                EnableChild(conditionB.child, false, conditionB.shouldBeRegisteredAsEventOnlyWhenActive);
            }
            else
            {
                oneChildIsEnabled = true;
                EnableChild(conditionB.child, true, conditionB.shouldBeRegisteredAsEventOnlyWhenActive);
            }
        }
    }
    private void EnableChild(GameObject child, bool enabled, bool shouldManagerEventRegister)
    {
        child.SetActive(enabled);
        if (disableCollidersOnDisabledChildren)
        {
            // Colliders are searched including inactive objects, since the child may be inactive.
            Collider2D[] childrenCollider2Ds = child.GetComponentsInChildren<Collider2D>(true);
            foreach (var col in childrenCollider2Ds)
            {
                col.enabled = enabled;
            }
        }

        if (shouldManagerEventRegister)
        {
            // Only when the condition asks for it are the EventActors under the child reactivated
            // or deactivated with it.
            var eventActors= child.GetComponentsInChildren<EventActor>(true);
            foreach(var e in eventActors)
            {
                if (enabled) e.Reactivate(); else e.Deactivate();
            }
        }
    }

    public void SetAllChildrenToSamePosition(Transform gameObjectToCopyPositionFrom) {
        foreach (ChildrenCondition childrenCondition in conditions) {
            childrenCondition.child.transform.position = gameObjectToCopyPositionFrom.position;
        }
    }
    
    private void RegisterAllDialogueCollections()
    {
        var coll= GetComponentsInChildren<DialogueCollection>(true);
        foreach (var d in coll)
        {
            d.RegisterToRelicCollector();
        }
    }

    public List<VariableReference> GetVariableReferences()
    {
        var vars = new List<VariableReference>();

        foreach (var conditionB in conditions)
        {
            VariablesVisualizer.AddPlainVariableToList(vars, conditionB.parameter, this);
        }

        return vars;
    }
}

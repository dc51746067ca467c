/*
 * A transition met when a comparison on the owning FSM's variables holds; the two bool comparators
 * read the variable directly, the others build an expression string for CalcBool. It also reports
 * its variable name as a reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VariableTransition : BaseTransition, IVariableReferencer
{
    [Serializable]
    public struct Comparison
    {
        public string variableName;
        public Comparator comparator;

        public string value;

        public bool Calc(VariableCollection vars)
        {
            if (comparator == Comparator.UseValue)
                return vars.GetBool(variableName);

            if (comparator == Comparator.NegateValue)
                return !vars.GetBool(variableName);
            
            // The expression is name, operator and value with no spaces, e.g. hp, LessThan and 3
            // give hp<3; an unmapped comparator gives an empty operator.
            string expr= variableName + VariableTransition.ToString(comparator) + value;
            return vars.CalcBool(expr);
        }
        
        public bool Calc()
        {
            // This overload uses the global variables rather than an FSM's.
            return Calc(Globals.Variables);
        }
    }

    public Comparison variableComparison;

    public static string ToString(Comparator c)
    {
        return c switch
        {
            Comparator.LessThan => "<",
            Comparator.LessThanOrEqual => "<=",
            Comparator.Greater => ">",
            Comparator.GreaterThanOrEqual => ">=",
            Comparator.Equals => "==",
            Comparator.DividesEvenly => "%",
            _ => ""
        };
    }

    public override bool isMet()
    {
        // GetFSM reads the controller from EndState, so EndState must be set.
        return variableComparison.Calc(GetFSM().Variables);
    }
    
    public List<VariableReference> GetVariableReferences()
    {
        var references = new List<VariableReference>();
        VariablesVisualizer.AddPlainVariableToList(references, variableComparison.variableName, this);
        return references;
    }
    
    public enum Comparator
    {
        [System.ComponentModel.Description("<")]
        LessThan, //<
        [System.ComponentModel.Description("<=")]
        LessThanOrEqual, //<=
        [System.ComponentModel.Description(">")]
        Greater, //>
        [System.ComponentModel.Description(">=")]
        GreaterThanOrEqual, //>=
        [System.ComponentModel.Description("==")]
        Equals, //==
        /// <summary>
        /// Maps to %, so the expression reads name%value.
        /// </summary>
        [System.ComponentModel.Description("%")]
        DividesEvenly,
        [System.ComponentModel.Description("")]
        UseValue, // A bool (IsTrue)
        [System.ComponentModel.Description("")]
        NegateValue // A bool (IsTrue)
    }
}

/*
 * Stores game variables as a dictionary from name to object. Its getters fall back to a default
 * when a key is missing or holds the wrong type. Its setters trim the name and log each write with
 * the caller's details. CalcBool evaluates condition strings in three forms: space-separated
 * chains of names joined by & or |, integer comparisons between two sides, or a single bool name
 * with an optional '!' in front. Lists are stored as delimited strings. FromDictionary and
 * AsDictionary hand over the dictionary itself rather than a copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/**
 * Supercedes StaticNumericState with dynamic variables to handle any variable
 * **/
public class VariableCollection
{

    private Dictionary<string, object> variables = new Dictionary<string, object>();
    public void FromDictionary(Dictionary<string, object> variables)
    {
        // Keeps the dictionary it is given, so later changes by either side are seen by both.
        this.variables = variables;
    }

    public void Clear()
    {
        variables.Clear();
    }
    public Dictionary<string, object> AsDictionary()
    {
        return variables;
    }

    /// <summary>
    /// The first match in array order wins, which is why two-character operators come first:
    /// "a&lt;=3" matches "&lt;=" before "&lt;".
    /// </summary>
    public string ContainsOneOf(string searchIn, /* highest to lowest */ string[] array)
    {
        foreach(string key in array)
        {
            if (searchIn.Contains(key)) return key;
        }

        return null;
    }

    internal bool GetBool(string name)
    {
        // A leading '!' inverts the result. A missing or non-bool value reads as false, so
        // "!unset" is true.
        bool not = name.StartsWith("!");
        name = name.ReplaceFirst("!", "");
        object state = GetObject(name, null);
        bool result = (state != null && state is bool) ? (bool)state : false;
        if (not) result = !result;
        return result;
    }

    internal int GetInt(string name, int defaultValue = 0)
    {
        object state = GetObject(name, null);
        // Only a stored int counts. A stored string "5" returns defaultValue.
        return (state != null && state is int) ? (int)state : defaultValue;
    }

    internal string GetString(string name, string defaultValue)
    {
        object state = GetObject(name, null);
        // Any stored type is turned into text with ToString, so a bool true reads "True".
        return (state != null) ? state.ToString() : defaultValue;
    }

    internal object GetObject(string name, object defaultValue)
    {
        object res;
        if (variables.TryGetValue(name, out res))
        {
            return res;
        }
        return defaultValue;
    }

    internal List<string> GetStringAsList(string name, string delimiter)
    {
        string source = GetString(name, "");
        if (source.IsEmpty()) return new List<string>();
        // Empty entries are dropped, so "a,,b" split on "," gives [a, b].
        return source.Split(new string[] { delimiter },
                                System.StringSplitOptions.RemoveEmptyEntries).ToList();
    }
    /**
     * index 0 of Pair contains arguments; index 1 of Pair contains name of the comparator 
     */
    public Pair<string[], string> GetArgumentsForBinaryComparison(string name)
    {
        // Splits into at most two parts at the first match: "gems>=3" gives ["gems", "3"] and
        // ">=". With empty parts removed, "<3" gives one part, which CalcBool rejects.
        string comparator = ContainsOneOf(name, new string[] { "<=", ">=", "<", ">", "==", "%" });

        if(comparator != null)
        {
            string[] delimiter = new string[] { comparator };
            return new Pair<string[], string>(
                name.Split(delimiter, 2,
                               System.StringSplitOptions.RemoveEmptyEntries), comparator);
        }

        return new Pair<string[], string>(new string[]{}, null);
    }

    public Pair<string[], string[]> GetArgumentsForBooleanExpression(string name)
    {
        Pair<string[], string[]> noArgumentsFound = new Pair<string[], string[]>(new string[] { }, new string[] { });

        string[] delimiters = new string[]  { "&", "|" };
        // Tokens must alternate between value and operator, separated by single spaces. "a & b |
        // !c" gives values [a, b, !c] and operators [&, |]. Any token out of place returns the
        // empty pair.
        string[] arguments = name.Split(' ');

        List<string> values = new List<string>();
        List< string > comparators= new List<string>();
        bool isValue = true;
        foreach (string argument in arguments)
        {
            // A token counts as an operator if it contains & or |, so "a&b" as a first token makes
            // the whole parse fail.
            string isComparator = ContainsOneOf(argument, delimiters);
            bool isComparatorBool = !string.IsNullOrEmpty(isComparator);

            if (isValue) // is next value, should not be comparator
            {
                if (isComparatorBool) return noArgumentsFound;
                values.Add(argument);
                isValue = false;
            }
            else // is next comparator, should not be value
            {
                if (!isComparatorBool) return noArgumentsFound;
                comparators.Add(isComparator);
                isValue = true;
            }
        }

        return new Pair<string[], string[]>(values.ToArray(), comparators.ToArray());
    }

    public bool IsBinaryComparison(string name)
    {
        return GetArgumentsForBinaryComparison(name).second != null;
    }

    public bool IsBooleanExpression(string name)
    {
        Pair<string[], string[]> args = GetArgumentsForBooleanExpression(name);
        // Needs at least two values and one operator, so a single name or "a &" is not treated as
        // a chain.
        return args.first.Length >= 2 && args.second.Length >= 1;
    }

    internal bool CalcBool(string name)
    {
        // Chains are checked before comparisons. In "a & b>=2", the part "b>=2" is read with
        // GetBool as a variable name, so it is false unless a bool is stored under that exact key.
        if (IsBooleanExpression(name))
        {
            Pair<string[], string[]> args = GetArgumentsForBooleanExpression(name);
            string[] values = args.first;
            string[] comparators = args.second;

            bool result = GetBool(values[0]);
            // Evaluated left to right with no precedence: "a | b & c" is (a | b) & c.
            for (int i = 0; i < values.Length-1; i++)
            {
                result = EvaluateTernaryExpression(result, comparators[i], GetBool(values[i + 1]));
            }

            return result;
        }
        else if (IsBinaryComparison(name))
        {
            Pair<string[], string> args = GetArgumentsForBinaryComparison(name);
            string[] values = args.first;
            string comparator = args.second;

            if (values.Length != 2)
            {
                Debug.Log("Trying to evaluate " + name + "; Only 2 params allowed (currently: " + values.Length + ")");
                Debug.Log("comparator: " + comparator);
                return false;
            }

            // Each side is either an integer literal or a variable name. Unset or non-int
            // variables read as -1, so "gems>=3" with gems unset is false. "%" is true when the
            // left side divides evenly by the right, as in "10%5", and false for a right side of 0.
            int parameterBefore = !int.TryParse(values[0], out parameterBefore) ?
                GetInt(values[0], -1) : parameterBefore;
            int parameterAfter = !int.TryParse(values[1], out parameterAfter) ?
                GetInt(values[1], -1) : parameterAfter;

            if (comparator != null)
                switch (comparator)
                {
                    case "<=":
                        return parameterBefore <= parameterAfter;
                    case ">=":
                        return parameterBefore >= parameterAfter;
                    case "==":
                        return parameterBefore == parameterAfter;
                    case "<":
                        return parameterBefore < parameterAfter;
                    case ">":
                        return parameterBefore > parameterAfter;
                    case "%":
                        return parameterAfter != 0 && parameterBefore % parameterAfter == 0;
                    default:
                        break;
                }

            return false;
        }

        // Anything that is neither a chain nor a comparison is read as one bool name.
        return GetBool(name);
    }

    private bool EvaluateTernaryExpression(bool leftValue, string op, bool rightValue)
    {
        if (op != null)
        {
            switch (op)
            {
                case "&":
                return leftValue && rightValue;
                case "|":
                return leftValue || rightValue;
                default:
                    break;
            }
        }

        // An unknown operator leaves the left value unchanged.
        return leftValue;
    }

    internal void SetBool(string name, bool value, 
        [CallerLineNumber] int lineNumber = 0,
        [CallerMemberName] string method = null,
        [CallerFilePath] string caller = null)
    {
        SetVarObject(name, value, lineNumber, method, caller);
    }

    internal void SetString(string name, string value,
        [CallerLineNumber] int lineNumber = 0,
        [CallerMemberName] string method = null,
        [CallerFilePath] string caller = null)
    {
        SetVarObject(name, value, lineNumber, method, caller);
    }

    public void SetVarObject(string name, object value, 
        [CallerLineNumber] int lineNumber = 0,
        [CallerMemberName] string method = null,
        [CallerFilePath] string caller = null)
    {
        // Null or whitespace-only names are ignored without logging.
        if (name == null || name.Trim().Equals("")) 
        {
            return;
        }
        Logger.Log(name + " <- " + value.ToString(), lineNumber, method, caller);

        string trimmedName = name.Trim();

        // Removing before adding makes this a replace. The trimmed name is the key, so " x " and
        // "x" write to the same entry.
        if (variables.ContainsKey(trimmedName))
        {
            variables.Remove(trimmedName);
        }
        variables.Add(trimmedName, value);
    }

    public void SetVarObjectFromString(string variableName, VariableType variableType, string variableValue,
        [CallerLineNumber] int lineNumber = 0,
        [CallerMemberName] string method = null,
        [CallerFilePath] string caller = null)
    {
        object stateValue = variableValue;
        if(variableType == VariableType.Boolean)
        {
            // The check ignores case, so "Yes", "TRUE" and "1" give true. Any other text, such as
            // "on", gives false.
            string boolParameter = stateValue.ToString().ToLower();
            stateValue = boolParameter.Equals("true") ||
                boolParameter.Equals("1") ||
                boolParameter.Equals("yes");
        }
        else if (variableType == VariableType.Integer)
        {
            int num;
            if (int.TryParse(stateValue.ToString(), out num))
            {
                stateValue = num;
            }
            else
            {
                // When the text is not a number, an error is logged and the variable is left as it
                // was.
                Debug.LogError("Tried to parse " + stateValue.ToString() + " to number: failed.");
                return;
            }
        }

        SetVarObject(variableName, stateValue, lineNumber, method, caller);
    }

    internal void SetListAsString(string name, List<string> value, string delimiter)
    {
        string listAsString = string.Join(delimiter, value);
        SetString(name, listAsString);
    }

    internal void AddToListAsString(string listName, string value, string delimiter, bool emulateSet = true)
    {
        List<string> list = GetStringAsList(listName, delimiter);
        if(list == null) list = new List<string>();
        // With emulateSet, a value already in the list is not added. The variable is rewritten
        // only when something is added.
        if (!emulateSet || !list.Contains(value))
        {
            list.Add(value);
            SetListAsString(listName, list, delimiter);
        }
    }

    internal void IncreaseInt(string name, int value = 1)
    {
        // A missing or non-int value starts from 0, so a stored string "5" is replaced by 1 when
        // the default step is used.
        SetVarObject(name, GetInt(name, 0) + value);
    }
}

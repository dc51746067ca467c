/*
 * Holds a lazily created singleton wrapping one VariableCollection of persistent variables. The
 * first read of instance builds it and, when SaveSystem reports a perma save, asks SaveSystem to
 * load it. Getters and the dictionary conversions only forward to the collection, while every
 * setter writes to the collection and then calls SaveOnlyPermaSaveData, so each change is saved at
 * once.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class PermaGlobals
{
    VariableCollection permaVariables = new VariableCollection();
    private static PermaGlobals _instance;
    public static PermaGlobals instance {
        get {
            if (_instance == null)
            {
                // _instance is assigned before the load call, so any read of instance made during
                // loading returns this object rather than building a second one.
                _instance = new PermaGlobals();
                if (SaveSystem.instance.IsTherePermaSave()) {
                    SaveSystem.instance.LoadPermaSaveData();
                }
            }
            return _instance;
        }
    }

    internal Dictionary<string, object> AsDictionary()
    {
        return permaVariables.AsDictionary();
    }

    internal void FromDictionary(Dictionary<string, object> dictionary)
    {
        this.permaVariables.FromDictionary(dictionary);
    }

    internal bool GetBool(string name)
    {
        return permaVariables.GetBool(name);
    }

    internal int GetInt(string name, int defaultValue = 0)
    {
        return permaVariables.GetInt(name, defaultValue);
    }

    internal string GetString(string name, string defaultValue)
    {
        return permaVariables.GetString(name, defaultValue);
    }

    internal object GetObject(string name, object defaultValue)
    {
       return permaVariables.GetObject(name, defaultValue);
    }

    internal List<string> GetStringAsList(string name, string delimiter)
    {
        return permaVariables.GetStringAsList(name, delimiter);
    }

    internal void SetBool(string name, bool value)
    {
        permaVariables.SetBool(name, value);
        // One save runs per setter call, so setting five variables in a row performs five saves.
        SaveSystem.instance.SaveOnlyPermaSaveData();
    }

    public void SetVarObject(string name, object value)
    {
        this.permaVariables.SetVarObject(name, value);
        SaveSystem.instance.SaveOnlyPermaSaveData();
    }

    internal void SetListAsString(string name, List<string> value, string delimiter)
    {
        permaVariables.SetListAsString(name, value, delimiter);
        SaveSystem.instance.SaveOnlyPermaSaveData();
    }

    /// <summary>
    /// Adds value to the stored integer through the collection, then saves like the other setters.
    /// </summary>
    internal void IncreaseInt(string name, int value)
    {
        permaVariables.IncreaseInt(name, value);
        SaveSystem.instance.SaveOnlyPermaSaveData();
    }
}

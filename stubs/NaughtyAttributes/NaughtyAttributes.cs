// Stand-in for the NaughtyAttributes package (not the real package): inspector attributes, markers only.
// src/ imports ButtonAttribute's nested names with `using static` and uses none of them.
using System;

namespace NaughtyAttributes
{
    /// <summary>Shows a method as an inspector button.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null) { }
    }
}

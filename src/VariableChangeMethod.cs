/*
 * Serializable change methods; Set has no prefix, while the others carry Int, Bool or String
 * prefixes.
 */
using System;

[Serializable]
public enum VariableChangeMethod {
    Set,
    Int_Add,
    Int_Multiply,
    Bool_Swap,
    String_Append
}

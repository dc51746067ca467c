/*
 * Serializable set of three operations; Set is value zero, so unassigned fields default to it.
 */
using System;

[Serializable]
public enum VariableChangerAttributeOperation {
    Set,
    Increase,
    Randomize
}

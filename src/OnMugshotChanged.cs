/*
 * Delegate type for handlers that receive a Sprite together with a name string.
 */
using UnityEngine;

public delegate void OnMugshotChanged(Sprite sprite, string name);

/*
 * Abstract component whose subclasses act on NextTurn and preview via ProjectNextTurn.
 */
using UnityEngine;

public abstract class ITurneable : MonoBehaviour
{
    public Vector2Int nextTurnProjection;

    public abstract void NextTurn();

    public abstract void ProjectNextTurn();
}

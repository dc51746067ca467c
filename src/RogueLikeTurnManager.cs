/*
 * Relays turn advancement and turn previews to every ITurneable in enemies, in list order; it
 * keeps no turn state itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class RogueLikeTurnManager : MonoBehaviour
{
    public List<ITurneable> enemies;

    public void NextTurn() {
        foreach (var enemy in enemies)
        {
            enemy.NextTurn();
        }
    }

    internal void ProjectNextTurn()
    {
        foreach (var enemy in enemies)
        {
            enemy.ProjectNextTurn();
        }
    }
}

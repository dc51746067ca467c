/*
 * Fires a rotating selection of shooters on each ShootNext call. counter chooses the start and
 * advances by one each call, wrapping at the list length. With arrayLength above zero, every
 * arrayLength-th shooter from that start also fires; with 6 shooters, arrayLength 2 and counter 1,
 * shooters 1, 3 and 5 fire.
 */
using System.Collections.Generic;
using UnityEngine;

public class MasterShooter : MonoBehaviour
{
    public List<Shooter> shooters;

    [Header("Other Options")]
    public int arrayLength;
    public Shooter shootThisEverytime;

    int counter = 0;
    /// <summary>
    /// A set, so an index reached twice after the modulo wrap fires only once.
    /// </summary>
    HashSet<int> indexes = new HashSet<int>();

    public void ShootNext()
    {
        var length = shooters.Count;
        if (counter >= length)
        {
            counter = 0;
        }

        indexes.Clear();
        if (arrayLength > 0)
        {
            for (int i = 0; i < length; i += arrayLength)
            {
                int index = (counter + i) % length;
                indexes.Add(index);
            }
        }
        else
        {
            indexes.Add(counter);
        }

        foreach (var index in indexes)
        {
            if (shooters[index].enabled)
            {
                shooters[index].Shoot();
            }
        }

        // This extra shooter fires on every call, in addition to the rotating selection.
        if (shootThisEverytime != null && shootThisEverytime.enabled)
        {
            shootThisEverytime.Shoot();
        }
        counter++;
    }
}

/*
 * Reset desolidifies every solid LavaSprinklerActor under SprinklersParent, including those on
 * inactive objects, and leaves the rest as they are.
 */
using UnityEngine;

public class LavaSprinklersResetter : MonoBehaviour
{
    public GameObject SprinklersParent;

    public void Reset()
    {
        var sprinklers = SprinklersParent.GetComponentsInChildren<LavaSprinklerActor>(true);
        foreach(var sprinkler in sprinklers)
        {
            if (sprinkler.isSolid())
            {
                sprinkler.BasicDesolidify();
            }
        }
    }
}

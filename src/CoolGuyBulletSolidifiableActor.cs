/*
 * After the base solidification, switches off the object holding the first Exploder found beneath
 * it.
 */
using UnityEngine;

public class CoolGuyBulletSolidifiableActor : SolidifiableSpriteAndCollisionsActor
{
    public override void Solidify()
    {
        base.Solidify();
        GetComponentInChildren<Exploder>(true).gameObject.SetActive(false);
    }
}

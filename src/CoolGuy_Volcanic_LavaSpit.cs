/*
 * Fires the shooter when the animation reaches shootFrame.
 */
using UnityEngine;

public class CoolGuy_Volcanic_LavaSpit : CoolGuyVolcanicState
{
    [Header("Lava Spit")]
    public Shooter shooter;
    public Bullet bullet;
    public int shootFrame = 4;

    public override void OnFramePlayed(int id)
    {
        if(id == shootFrame)
        {
            // Set right before Shoot so that this state's bullet is the one fired.
            shooter.bullet = bullet;
            shooter.Shoot();
        }
    }
}

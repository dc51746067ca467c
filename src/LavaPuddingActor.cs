/*
 * Turns a pathing lava actor solid or liquid and, when it solidifies inside a listed area, makes
 * it use that area's colliders. Solidify finds the first area containing the actor's position,
 * swaps in that area's collider list, calls the base solidify, halts pathing and can glide the
 * actor to the area's position. Desolidify calls the base and resumes pathing. Update can tint the
 * sprite as a debug view.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class LavaPuddingActor : SolidifiableSpriteAndCollisionsActor
{
    public bool centerInArea = true;

    public List<CorrectAreaColliderHolder> correctAreas;
    [Header("Debug")]
    public bool coloriseWhenInArea = true;
    public Color colorWhenInArea = Color.green;

    [Header("AI")]
    public FollowPath followPath;
    public AIPath aiPath;

    SpriteRenderer renderer;

    /// <summary>
    /// True only while the position lies inside at least one listed area.
    /// </summary>
    public override bool ColliderChangeCondition()
    {
        return GetTouchedArea() != null;
    }

    // Checks through all correct areas (area where the actor is supposed to enable and disable colliders) and returns the first area encountered
    public CorrectAreaColliderHolder GetTouchedArea() 
    {
        foreach(var area in correctAreas)
        {
            if (area.Contains(transform.position))
                return area;
        }
        return null;
    }

    public override void Solidify()
    {
        var area = GetTouchedArea();

        //Conditions de surface
        if (area)
        {
            // Set before base.Solidify runs; outside every area the previous list stays.
            ChangeCollidersToEnableDisable(area.collidersToDisable);
        }

        base.Solidify();
        if (followPath)
        {
            followPath.isPaused = true;
        }
        if (aiPath)
        {
            aiPath.canMove = false;
        }
        // Glides from the current position to the area's position over 0.2.
        if (area && centerInArea)
            Anims.Move(this, transform.position, area.transform.position, .2f);
    }

    void ChangeCollidersToEnableDisable(List<Collider2D> collidersToDisable)
    {
        collidersWhenSolid.colliders = collidersToDisable;
    }

    public override void Desolidify()
    {
        base.Desolidify();
        if (followPath)
        {
            followPath.isPaused = false;
        }
        if (aiPath)
        {
            aiPath.canMove = true;
        }
    }

    private void Awake()
    {
        renderer = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        if(coloriseWhenInArea){
            if (ColliderChangeCondition())
            {
                renderer.color = colorWhenInArea;
            }
            else
            {
                // White is restored whenever the actor is outside every area.
                renderer.color = Color.white;
            }
        }


    }
}

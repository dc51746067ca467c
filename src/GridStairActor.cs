using System.Collections.Generic;
using UnityEngine;

public class GridStairActor : StairActor
{
    public List<GridElementModification> onOpen;
    
    public override void Open()
    {
        // Opening twice would reapply the walkability changes, so a second call is ignored.
        if(isOpened)
            return;
        base.Open();
        foreach (var modifier in onOpen)
        {
            var gridElement = modifier.element;
            var newWalkability = modifier.newWalkability;
            var forLine = modifier.forLine;
            // A line of -1 (or below) applies the map to the whole element; 0 and above go to that line.
            if(forLine< 0)
                gridElement.SetWalkabilityMap(newWalkability);
            else
                gridElement.SetWalkabilityMap(newWalkability, forLine);
        }
    }
}

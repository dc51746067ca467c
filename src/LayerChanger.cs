/*
 * Moves the player between two layers as it leaves this trigger box. On exit it works out which
 * side the player left through, picks layer A (up or right) or layer B, sets that layer on the
 * optional grid and on the player, then fires the matching event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(BoxCollider2D))]
public class LayerChanger : MonoBehaviour
{

    public enum Direction { LeftToRight, DownToUp }
    public Direction direction;
    [Header("Level A (Up or Right)")]
    [Range(-1,1)]
    public int levelALayer;
    public UnityEvent whenGoUp;

    [Header("Level B (Down or Left)")]
    [Range(-1, 1)]
    public int levelBLayer;
    public UnityEvent whenGoDown;



    [Header("Grid")]
    public TileGrid grid;
    private BoxCollider2D boxCollider;


    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider2D>();
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.isPlayer()) return;

        Vector2 playerPos = Globals.Player.move.GetPosition();

        // Clamps the player's position onto the box, so the point lies on the edge the player left
        // through.
        Vector2 contactPoint = boxCollider.ClosestPoint(playerPos);

        Vector2 collider2DCenter = boxCollider.bounds.center;

        // With DownToUp, a box centred at y=2 and a player leaving at y=3 gives isUp true, so
        // levelALayer is used.
        bool isUp = direction == Direction.DownToUp
            ? contactPoint.y > collider2DCenter.y
            : contactPoint.x > collider2DCenter.x;

        int newLayer = isUp ? levelALayer : levelBLayer;

        UpdateGrid(newLayer);

        Globals.Player.SetPlayerLayer(newLayer);
         
        if (isUp) whenGoUp?.Invoke();
        if (!isUp) whenGoDown?.Invoke();
         
    }

     
    private void UpdateGrid(int layer)
    {
        if (grid)
        {
            grid.currentLayer = layer;
            grid.SetWalkabilityRuleDefault();
            // The player's grid is only pointed at this grid when one is assigned here.
            if (Globals.Player.grid)
                Globals.Player.grid.SetGrid(grid);
        }
    }

}

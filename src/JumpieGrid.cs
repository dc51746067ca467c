/*
 * Runs the selection display and shutdown of a puzzle grid. ShowSelection spawns an indicator over
 * each candidate cell and names it "x;y" after its grid position, using the selected look for the
 * first cell. ChangeSelection parses those names to move the selected look to the best candidate
 * in the direction of the input. GetSelection returns the position that is currently selected.
 * Deactivate destroys the listed objects, fades the saturation of each TileGrid element to zero,
 * and calls the player's grid controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static TileGrid;

public class JumpieGrid : MonoBehaviour
{
    [Header("Cell Sprites")]
    public Sprite numeric1;
    public Sprite numeric2;
    public Sprite numeric3;
    public Sprite hole;
    public Sprite fire;

    [Header("Selection Sprites")]
    public GameObject candidateObject;
    public GameObject selectedObject;

    [Header("Hole")]
    public Color HoleColor;

    [Header("Fire")]
    public ParticleSystem fireEmitter;
    public float fireTime;
    public Vector3 fireOffset;
    public List<GameObject> gameObjectsToDestroy;

    [Header("Quick Setup")]
    public char num1Char = '1';
    public char num2Char = '2';
    public char num3Char = '3';
    public char holeChar = 'h';
    public char fireChar = 'f';

    [Header("Deactivation")]
    public bool isActive = true;
    public float timeToDeactivate;
    [TextArea]
    public string BottomLeftOrderedString;

    public enum JumpieCellType
    {
        Numeric,
        Hole,
        Fire,
        WayOut
    }

    private static readonly Vector2Int NoneSelected = new Vector2Int(-1, -1);

    private List<SpriteRenderer> selectionIndicators = new List<SpriteRenderer>();
    private Vector2Int currentSelectionIndex = NoneSelected;

    internal void ShowSelection(List<GridElement> selection)
    {
        currentSelectionIndex = NoneSelected;
        ClearIndicators();
        foreach (var cell in selection)
        {
            Vector2Int position = cell.GetPosition();
            // The first cell in the list becomes the selected one. Every later cell gets the
            // candidate prefab.
            if (currentSelectionIndex == NoneSelected)
            {
                currentSelectionIndex = position;
            }
            var indicator = Instantiate(currentSelectionIndex == position ? selectedObject : candidateObject
                , cell.transform.position, Quaternion.identity, transform);
            // The name stores the grid position. ChangeSelection reads it back with short.Parse,
            // so it has to stay in "x;y" form.
            indicator.name = position.x + ";" + position.y;
            selectionIndicators.Add(indicator.GetComponent<SpriteRenderer>());
        }
    }

    public void ClearIndicators()
    {
        Utils.DestroyAll(selectionIndicators);
    }

    internal void ChangeSelection(Vector2Int input)
    {
        if (selectionIndicators.Count == 0)
        {
            return;
        }
        // The starting best distance is 1000, so any candidate nearer than that can win.
        float closest = 1000;
        // The target is one input step from the current selection, for example (2,3) plus (1,0)
        // gives (3,3). Candidates are scored by their distance to this target.
        Vector2Int finalPosition = currentSelectionIndex + input;

        SpriteRenderer newIndicator = null;
        SpriteRenderer oldIndicator = null;
        Vector2Int newIndicatorIndex = NoneSelected;

        foreach (SpriteRenderer indicator in selectionIndicators)
        {
            var name = indicator.gameObject.name.Split(';');
            var indicatorIndex = new Vector2Int(short.Parse(name[0]), short.Parse(name[1]));
            if (indicatorIndex == currentSelectionIndex)
            {
                oldIndicator = indicator;
            }
            else
            {
                float distance = Vector2Int.Distance(indicatorIndex, finalPosition);
                bool selectThis = closest > distance;
                // On a near tie, the candidate nearer the target along the dominant axis of the
                // input wins.
                if (Utils.NearEnough(closest, distance, 0.05f)) // equal
                {
                    if (Math.Abs(input.x) > Math.Abs(input.y)) // x input
                    {
                        float distanceX = Mathf.Abs(newIndicatorIndex.x - finalPosition.x);
                        float distanceThisX = Mathf.Abs(indicatorIndex.x - finalPosition.x);
                        if (distanceThisX < distanceX)
                        {
                            selectThis = true;
                        }
                    }
                    else // y input
                    {
                        float distanceY = Mathf.Abs(newIndicatorIndex.y - finalPosition.y);
                        float distanceThisY = Mathf.Abs(indicatorIndex.y - finalPosition.y);
                        if (distanceThisY < distanceY)
                        {
                            selectThis = true;
                        }
                    }
                }
                // Candidates off the input's side are dropped. With input (1,0), an indicator in
                // the same column gives sign 0, which is not 1, so it is rejected even when it is
                // the nearest.
                if (input.x != 0)
                {
                    int inputX = input.x;
                    int indicatorX = Math.Sign(indicatorIndex.x - currentSelectionIndex.x);

                    if (inputX != indicatorX)
                    {
                        selectThis = false;
                    }
                }
                if (input.y != 0)
                {
                    int inputY = input.y;
                    int indicatorY = Math.Sign(indicatorIndex.y - currentSelectionIndex.y);

                    if (inputY != indicatorY)
                    {
                        selectThis = false;
                    }
                }
                if (selectThis)
                {
                    closest = distance;
                    newIndicator = indicator;
                    newIndicatorIndex = indicatorIndex;
                }
            }
        }

        // If no candidate lies in that direction, the selection is left unchanged.
        if (newIndicator == null)
        {
            return;
        }

        // Only the sprites are swapped. The indicator objects and their names stay as they are.
        oldIndicator.sprite = candidateObject.GetComponent<SpriteRenderer>().sprite;
        newIndicator.sprite = selectedObject.GetComponent<SpriteRenderer>().sprite;
        currentSelectionIndex = newIndicatorIndex;

    }

    internal Vector2Int GetSelection()
    {
        return currentSelectionIndex;
    }

    public void Deactivate()
    {
        isActive = false;
        Utils.DestroyAll(gameObjectsToDestroy);
        StartCoroutine(DesaturationCoroutine());
        Globals.Player.grid.SetGridMovement(false, true);
    }

    IEnumerator DesaturationCoroutine()
    {
        // One fade is started per element. Yielding a float waits a single frame in Unity, so each
        // cell starts its fade one frame after the previous one.
        foreach (GridElement cell in GetComponent<TileGrid>().elements)
        {
            // Accessing renderer.material gives each cell its own material instance, so its
            // "Saturation" runs from 1 to 0 over timeToDeactivate without touching shared
            // materials.
            StartCoroutine(Anims.Lerp(1, 0, timeToDeactivate, true, (float t) => { cell.GetComponent<SpriteRenderer>().material.SetFloat("Saturation", t); }));
            yield return 0.01f;
        }
    }
}

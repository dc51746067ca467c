/*
 * Rescales the loaded scenes from Globals.PPU to currentPPU pixels per unit. Multiply gathers
 * every Transform, active or not, from all loaded scenes, then, depending on its flags, multiplies
 * local positions, box and polygon collider geometry and sprite sorting orders by currentPPU /
 * Globals.PPU, for example 32 / 16 = 2.
 */
using System.Collections.Generic;
using UnityEngine;

public class PositionMultiplier : MonoBehaviour
{
    public int currentPPU = 32;
    public bool snap = true;

    /// <summary>
    /// Each flag enables one pass; the passes run together per transform inside the same loop.
    /// </summary>
    public void Multiply(bool positions, bool colliders, bool sortorders, bool transferOrderByY) {
        List<Transform> allTransforms = FindObjectsOfTypeAll<Transform>();
        float tempMultiplier = currentPPU / Globals.PPU;

        foreach (Transform singleTransform in allTransforms) {

            //Multiply Positions
            if (positions) {
                // Scaling every local position by the same factor scales world positions by that
                // factor too, since each child's world position is a linear function of its
                // parent's.
                singleTransform.transform.localPosition *= tempMultiplier;

                // With snap on, the scaled position is passed through Utils.Snap after every
                // multiplication.
                if (snap)
                    singleTransform.transform.localPosition = Utils.Snap(singleTransform.transform.localPosition);
            }

            //Multiply Colliders - Only box and polygons!
            if (colliders) {
                BoxCollider2D boxCollider = singleTransform.GetComponent<BoxCollider2D>();
                if (boxCollider != null) {
                    // Size and offset are scaled together so the box keeps its place relative to
                    // the sprite.
                    boxCollider.size *= tempMultiplier;
                    boxCollider.offset *= tempMultiplier;
                }

                PolygonCollider2D polygonCollider = singleTransform.GetComponent<PolygonCollider2D>();
                if (polygonCollider != null) {
                    Vector2[] points = polygonCollider.points;
                    for(int i=0; i < points.Length; i++) points[i] *= tempMultiplier;
                    // The points array is assigned back because changing the fetched copy alone
                    // does not change the collider.
                    polygonCollider.points = points;
                }
            }

            //Multiply Sprite Sortorder
            SpriteRenderer sprite = singleTransform.GetComponent<SpriteRenderer>();
            OrderByY orderByY = singleTransform.GetComponent<OrderByY>();
            // Orders are rounded to whole numbers, e.g. order 7 with factor 0.5 gives 3.5, which
            // becomes 4.
            if(sortorders && sprite != null) 
                sprite.sortingOrder = Mathf.RoundToInt(sprite.sortingOrder*tempMultiplier);
            
            // This runs regardless of sortorders, so for objects with OrderByY the recalculated
            // order replaces the multiplied one.
            if (transferOrderByY && sprite != null && orderByY != null)
                orderByY.CalcSortingOrder(sprite);
        }
    }

    /// <summary>
    /// And will even get game objects that are hidden/inactive in the scene
    /// </summary>
    /// <typeparam name="T">The type</typeparam>
    /// <returns>List with all objects</returns>
    public static List<T> FindObjectsOfTypeAll<T>()
    {
        List<T> results = new List<T>();
        Debug.Log("Scenes: " + UnityEngine.SceneManagement.SceneManager.sceneCount);
        // Scenes that are not loaded are skipped, and within loaded ones every root object is
        // searched with inactive children included.
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
        {
            var s = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
            if (!s.isLoaded)
            {
                continue;
            }
            var allGameObjects = s.GetRootGameObjects();
            for (int j = 0; j < allGameObjects.Length; j++)
            {
                var go = allGameObjects[j];
                results.AddRange(go.GetComponentsInChildren<T>(true));
            }
        }
        return results;
    }
}

/*
 * Editor helper that reads every sprite slice stored in the same asset as sprite and builds one
 * GameObject with a SpriteRenderer per slice. Each object is placed at its slice's pixel position
 * in the sheet, scaled by positionMultiplier and divided by Globals.PPU, so with bottom-left
 * pivots the sheet's layout is rebuilt in the scene. Keywords found in a slice's name choose its
 * sorting layer, an OrderByY component, a red review tint and which collider it gets. A non-blank
 * sortingLayerName overrides the keyword layers, and embed gathers all objects under one new
 * parent.
 */
using DigitalRuby.AdvancedPolygonCollider;
using System.Linq;
using UnityEditor;
using UnityEngine;

public class PositionSpriteSlices : MonoBehaviour
{
    public bool createAdvancedPolyCollider;
    public bool embed = true;
    public bool createCollider = true;
    public string sortKeyword = "SORT";
    public string overKeyword = "OVER";
    public string belowKeyword = "BELOW";
    public string reviewKeyword = "REV";
    public string noColliderKeyword = "NOCOLLIDER";

    public string boxColliderKeyword = "BOX";

    [Header("This two override the previous options!")]
    public string sortingLayerName = "";
    public int sortingLayerOrder;
    public float positionMultiplier = 1.0f;

    [Header("Slices have to have Bottom-left (0,0) pivot!")]
    public Sprite sprite;
    public Material material;
    
    /// <summary>
    /// Logs bounds, pivot and rects of this object's sprite; it needs a SpriteRenderer with a
    /// sprite assigned.
    /// </summary>
    public void PrintSpriteInfo() {
        SpriteRenderer spriteR = GetComponent<SpriteRenderer>();
        Debug.Log("Name: " + gameObject.name);
        Debug.Log("Bounds: " + spriteR.bounds);
        Debug.Log("sBounds: " + spriteR.sprite.bounds);
        Debug.Log("Pivot: " + spriteR.sprite.pivot);
        Debug.Log("Rect: " + spriteR.sprite.rect);
        Debug.Log("tRect: " + spriteR.sprite.textureRect);
        Debug.Log("MaxY+Pivot: " + (spriteR.bounds.max.y + spriteR.sprite.pivot.y));
        Debug.Log("CY+EY+PY: " + (spriteR.bounds.center.y + spriteR.bounds.extents.y + spriteR.sprite.pivot.y));
    }

    public void BuildObject() 
    {
        // With embed off there is no parent and each slice object stays at the scene root.
        GameObject tempParent = embed ? new GameObject() : null;
        Sprite[] sprites = GetSlices();
        Debug.Log("slices count: " + sprites.Length);
        foreach (Sprite slice in sprites)
        {
            GameObject go = new GameObject();
            SpriteRenderer goR = go.AddComponent<SpriteRenderer>();
            goR.sprite = slice;
            if (material)
                goR.material = material;
            string newName = slice.name;
            go.name = newName;

            Debug.Log(slice.rect);
            // Slice rects are in texture pixels, e.g. a slice at (64, 32) with multiplier 1 and
            // PPU 32 lands at (2, 1).
            go.transform.position = slice.rect.position * positionMultiplier / Globals.PPU;

            // OVER or SORT names sort dynamically on the Units layer; a BELOW test follows, so a
            // name holding both keywords ends on Wall Below.
            if (isUpperWall(newName)) {
                go.AddComponent<OrderByY>();
                goR.sortingLayerName = "Units";
            }
            if (isBelowWall(newName)){
                goR.sortingLayerName = "Wall Below";
                goR.sortingOrder = 0;
            }
            if (isToReviewWall(newName)) { 
                goR.color = Color.red;
            }
            // NOCOLLIDER names get no collider; otherwise BOX gives a box and any other name a
            // polygon, optionally with AdvancedPolygonCollider added.
            if (shouldCreateCollider(newName) && createCollider) {
                if (isBox(newName))
                {
                    go.AddComponent<BoxCollider2D>();
                }
                else {
                    go.AddComponent<PolygonCollider2D>();
                    if (createAdvancedPolyCollider)
                    { go.AddComponent<AdvancedPolygonCollider>(); }
                }
            }
            // A blank or whitespace-only sortingLayerName keeps the keyword-based layers.
            if (sortingLayerName.Trim() != "") { 
                goR.sortingLayerName = sortingLayerName;
                goR.sortingOrder = sortingLayerOrder;
            }
            if (tempParent != null) {
                go.transform.parent = tempParent.transform;
                // The parent is renamed on every slice, so it ends up named after the last slice
                // processed.
                tempParent.name = go.name;
            }
        }
    }

    private bool isBox(string objName) {
        return hasKeyword(objName, boxColliderKeyword);
    }

    private bool hasKeyword(string objName, string keyword) {
        // The name is upper-cased before the substring test, so "wall_over_1" matches OVER.
        return objName.ToUpper().Contains(keyword);
    }

    private bool shouldCreateCollider(string objName) {
        return !hasKeyword(objName, noColliderKeyword) && createCollider;
    }

    private bool isToReviewWall(string objName) {
        return hasKeyword(objName, reviewKeyword);
    }

    private bool isBelowWall(string objName) {
        return hasKeyword(objName, belowKeyword);
    }

    private bool isUpperWall(string objName) {
        return hasKeyword(objName, overKeyword) || hasKeyword(objName, sortKeyword);
    }

    /// <summary>
    /// OfType drops the other assets stored at that path, such as the texture itself, leaving only
    /// the sprites.
    /// </summary>
    private Sprite[] GetSlices() {
        // The sheet's slices are the sprites stored with its texture asset.
        return AssetDatabase.LoadAllAssetsAtPath(AssetDatabase.GetAssetPath(sprite)).OfType<Sprite>().ToArray();
    }
}

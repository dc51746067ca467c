/*
 * Holds two sets of five UI images, front and back, one per reveal direction, and maps a dialogue
 * image type to its front and back pair. InitFromScene fills both sets by exact GameObject names
 * and returns itself for chaining; copyFrontsToBacks copies each front's sprite and alpha to the
 * back image of the same direction.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class CutsceneImageCollection
{
    [Serializable]
    public class Directionals
    {
        public Image Static;
        public Image BottomUp;
        public Image UpBottom;
        public Image LeftRight;
        public Image RightLeft;

        public Image[] All()
        {
            // The fixed order Static, BottomUp, UpBottom, LeftRight, RightLeft lets
            // copyFrontsToBacks pair fronts and backs by index.
            return new[] { Static, BottomUp, UpBottom, LeftRight, RightLeft };
        }
    }

    public Directionals back;
    public Directionals front;

    public CutsceneImageCollection InitFromScene()
    {
        front= new Directionals();
        // GameObject.Find returns only active objects, so a missing or inactive image leaves null
        // and GetComponent throws.
        front.Static = GameObject.Find("Image Static").GetComponent<Image>();
        front.BottomUp = GameObject.Find("Image Bottom Up").GetComponent<Image>();
        front.UpBottom = GameObject.Find("Image Up Bottom").GetComponent<Image>();
        front.LeftRight = GameObject.Find("Image Left Right").GetComponent<Image>();
        front.RightLeft = GameObject.Find("Image Right Left").GetComponent<Image>();
        back= new Directionals();
        back.Static = GameObject.Find("Image Static - Back").GetComponent<Image>();
        back.BottomUp = GameObject.Find("Image Bottom Up - Back").GetComponent<Image>();
        back.UpBottom = GameObject.Find("Image Up Bottom - Back").GetComponent<Image>();
        back.LeftRight = GameObject.Find("Image Left Right - Back").GetComponent<Image>();
        back.RightLeft = GameObject.Find("Image Right Left - Back").GetComponent<Image>();
        
        return this;
    }

    internal Image[] All()
    {
        // Back images come first, then front, ten entries in all.
        return back.All().Concat(front.All()).ToArray();
    }

    internal Pair<Image> GetFrontBackFor(DialogueAction.ShowImageType type)
    {
        switch (type)
        {
            case DialogueAction.ShowImageType.BottomUp:
                return new Pair<Image>(front.BottomUp, back.BottomUp);
            case DialogueAction.ShowImageType.UpBottom:
                return new Pair<Image>(front.UpBottom, back.UpBottom);
            case DialogueAction.ShowImageType.LeftRight:
                return new Pair<Image>(front.LeftRight, back.LeftRight);
            case DialogueAction.ShowImageType.RightLeft:
                return new Pair<Image>(front.RightLeft, back.RightLeft);
            default:
                // Static and any type not listed fall back to the static pair.
                return new Pair<Image>(front.Static, back.Static);
        }
    }

    internal void copyFrontsToBacks()
    {
        Image[] fronts = front.All();
        Image[] backs = back.All();
        
        for (int i = 0; i < fronts.Length; i++)
        {
            backs[i].sprite = fronts[i].sprite;
            new Anims.Colorable(backs[i]).alpha = fronts[i].color.a;
        }
    }
}

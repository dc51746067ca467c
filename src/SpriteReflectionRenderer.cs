using UnityEngine;

/// <summary>
/// Draws the origin sprite mirrored below it, as a reflection, copying its sprite and order every
/// frame.
/// </summary>
public class SpriteReflectionRenderer : MonoBehaviour
{

    public SpriteRenderer reflectionSpriteRenderer;
    [SerializeField]
    private bool alwaysAlignVertically = true;
    [SerializeField]
    private float verticalOffset;
    [SerializeField]
    private bool isNotChildOfOrigin;
    [SerializeField]
    private SpriteRenderer originSpriteRenderer;

    private Vector3 repositionVector;

    private float computedVerticalOffset;

    public void SetIsNotChildOfOrign(bool isNotChild)
    {
        this.isNotChildOfOrigin = isNotChild;
    }

    public void SetOriginSpriteRenderer(SpriteRenderer originSpriteRenderer)
    {
        this.originSpriteRenderer = originSpriteRenderer;
    }

    public void SetVerticalOffset(float offset)
    {
        this.verticalOffset = offset;
        ApplyVerticalOffset();
    }

    private void ApplyVerticalOffset()
    {
        // Puts the reflection under the bottom of the origin's bounds, minus verticalOffset and
        // the sprite pivot height in world units.
        transform.position = new Vector3(
                transform.position.x,
                originSpriteRenderer.bounds.min.y - verticalOffset - (originSpriteRenderer.sprite.pivot.y / originSpriteRenderer.sprite.pixelsPerUnit),
                transform.position.z);
        repositionVector = this.transform.position;
        // Stored so a reflection that is not a child can follow the origin at a fixed height
        // difference.
        computedVerticalOffset = this.transform.position.y - originSpriteRenderer.transform.position.y;
    }

    void Awake() {
        //Automatic assigment of sprite renderers in case they haven't been set in the inspector
        //Assume this script is attached to its reflection sprite renderer gameObject
        if(reflectionSpriteRenderer == null)
        {
            reflectionSpriteRenderer = GetComponent<SpriteRenderer>();
        }
        if(originSpriteRenderer == null)
        {
            // Starts from the parent so this object's own renderer is not picked up as the origin.
            originSpriteRenderer = transform.parent.GetComponentInParent<SpriteRenderer>();
        }
    }

    // Start is called before the first frame update
    void Start()
	{
        ApplyVerticalOffset();

        // A y scale of -1 makes the mirror image.
        this.transform.localScale = new Vector3(1f, -1f, 1f);		
	}
	
	void LateUpdate() {
        //synch sprite with origin sprite renderer
        reflectionSpriteRenderer.sprite = originSpriteRenderer.sprite;

        //synch render order with origin sprite renderer
        reflectionSpriteRenderer.sortingOrder = originSpriteRenderer.sortingOrder;
        
        //if always aligned vertically, just adapt the X-component
        if(alwaysAlignVertically)
        {
            // Keeps the height from the last ApplyVerticalOffset and tracks only the parent's x
            // and z.
            repositionVector.x = this.transform.parent.position.x;
            repositionVector.z = this.transform.parent.position.z;
            this.transform.position = repositionVector;
        }

        //if it is not my child, follow original sprite renderer
        if (isNotChildOfOrigin)
        {
            // Runs after the alignment above and overrides it.
            this.transform.position = originSpriteRenderer.transform.position + new Vector3(0, computedVerticalOffset, 0);
        }

     }
}

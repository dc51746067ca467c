using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slides a RectTransform between its start position and 900 units below it, with an optional sine
/// wobble on top.
/// </summary>
public class MovableCanvasObject : MonoBehaviour
{

    Vector2 originalPosition = Vector2.zero;
    Vector2 centerPosition = Vector2.zero;
    Vector2 startPosition = Vector2.zero;
    Vector2 offset = Vector2.zero;
    Vector2 targetPosition = Consts.InvalidVector;


    float ogSpeed = -1;
    [Header("Move Speed")]
    public float speed = 1;

    RectTransform rect;
    void init()
    {
        // While initDelay is above 0.1 the first position isn't captured, and Update counts the
        // delay down.
        if (IsDelayed())
            return;

        if (_init) { return; }
        _init = true;
        rect = GetComponent<RectTransform>();
        originalPosition = rect.anchoredPosition;
        centerPosition = rect.anchoredPosition;
        ogSpeed = speed;
    }

    bool moving;
    float t; //Time variable to hold how far along we are in the lerp process.

    [Header("Sine Mode")]
    public bool sinActive = false;
    public Vector2 sinTimeOffset = Vector2.zero;
    public Vector2 sinSpeed = Vector2.zero;
    public Vector2 sinMagnitude = Vector2.zero;

    [Header("Wait Before init")]
    public float initDelay = 0f;
    bool _init = false;

    bool IsDelayed()
    {
        return (initDelay > 0.1f);
    }

    private void Start()
    {
        
        init();
    }

    private void Update()
    {
        init();

        if(IsDelayed())
        {
            initDelay -= Time.deltaTime;
            return;
        }


        if (rect == null)
        {
            return;
        }

        if (sinActive)
        {
            // Zero sinSpeed on an axis turns off that axis's wobble, since it is the divisor.
            offset.x = Utils.isZero(sinSpeed.x) ? 0 :
                sinMagnitude.x * Mathf.Sin((sinTimeOffset.x + Time.time) / sinSpeed.x);

            offset.y = Utils.isZero(sinSpeed.y) ? 0 :
                sinMagnitude.y * Mathf.Sin((sinTimeOffset.y + Time.time) / sinSpeed.y);
        }

        if (moving)
        {
            // t reaches 1 after 1/speed seconds, after which the normal speed comes back.
            t += Time.deltaTime * speed;
            t = t > 1 ? 1 : t;
            centerPosition = Vector2.Lerp(startPosition, targetPosition, t);

            if (t >= 1)
            {
                moving = false;
                speed = ogSpeed;
            }
        }

        rect.anchoredPosition = centerPosition + offset;
    }

    public void DownTilOutside(bool instant = false)
    {
        // DownTilOutside is called by MenuController at start, so when using this in a scene
        // DownTilOutside will be called BEFORE start, so need to init it here, before we set the values
        init();
        // Speed 1000 completes the move in about one frame. The normal speed is saved only when no
        // instant move is pending, so a second one does not save 1000 as the normal speed.
        if (instant == true)
        {
            if (speed != 1000)
                ogSpeed = speed;
            speed = 1000;
        };

        moving = true;
        t = 0;
        startPosition = centerPosition;
        targetPosition = originalPosition + new Vector2(0, -900f);
    }

    internal void UpTilOg()
    {

        init();
        moving = true;
        t = 0;
        startPosition = centerPosition;
        targetPosition = originalPosition;
    }


}

/*
 * Builds a physics chain tethering the skeleton dog to this anchor, and tells the dog to start
 * charging while the player is inside this trigger. With autoComposeChain set, Start spawns
 * numberOfLinks rigidbody links in a line toward the dog. It hinges each link to the next and the
 * last one to the dog, and gives every link a reflection renderer.
 */
using UnityEngine;

public class SkeletonDoggoChainController : TickOnlyFixed
{
    [SerializeField]
    private SkeletonDoggoController doggo;
    [SerializeField]
    private bool playerIsInside;

    [Header("Auto Compose Chain Settings")]

    [SerializeField]
    private bool autoComposeChain;
    [SerializeField]
    private int numberOfLinks = 6;
    [SerializeField]
    private Rigidbody2D chainLinkPrefab;
    [SerializeField]
    private SpriteReflectionRenderer chainLinkReflectionPrefab;
    [SerializeField]
    private Transform linkReflectionsParent;

    // Start is called before the first frame update
    void Start()
    {
        if (!doggo)
        {
            doggo = GetComponentInChildren<SkeletonDoggoController>();
        }   

        if(autoComposeChain)
        {
            // The DistanceJoint2D length is split evenly: 3 units over 6 links places links 0.5
            // apart, at 0, 0.5 … 2.5 along headDirection. numberOfLinks must be at least 1,
            // because the last link is indexed after the loop.
            float deltaDistance = GetComponent<DistanceJoint2D>().distance / numberOfLinks;

            Vector3 headDirection = doggo.transform.position - transform.position;
            headDirection.Normalize();

            Rigidbody2D[] links = new Rigidbody2D[numberOfLinks];
            HingeJoint2D joint;

            for (int i = 0; i < numberOfLinks; i++)
            {
                Rigidbody2D link = Instantiate(chainLinkPrefab, transform);
                link.transform.localPosition = headDirection * (i * deltaDistance);

                links[i] = link;

                if (i > 0)
                {
                    joint = links[i - 1].gameObject.AddComponent<HingeJoint2D>();
                    SetupHingeJoint2D(joint, links[i], headDirection, deltaDistance);
                }
                else
                {
                    // The first link is pinned in place and acts as the fixed end of the chain.
                    link.constraints = RigidbodyConstraints2D.FreezePosition;
                }

                SpriteReflectionRenderer linkReflection = Instantiate(chainLinkReflectionPrefab, linkReflectionsParent);
                // Reflections are parented under linkReflectionsParent rather than under the
                // links, so each one is told which sprite to follow.
                linkReflection.SetIsNotChildOfOrign(true);
                linkReflection.SetOriginSpriteRenderer(link.GetComponent<SpriteRenderer>());
            }

            joint = links[numberOfLinks - 1].gameObject.AddComponent<HingeJoint2D>();
            SetupHingeJoint2D(joint, doggo.GetComponent<Rigidbody2D>(), headDirection, deltaDistance);
        }
    }

    void SetupHingeJoint2D(HingeJoint2D joint, Rigidbody2D connectedBody, Vector3 headDirection, float deltaDistance)
    {
        joint.connectedBody = connectedBody;
        joint.autoConfigureConnectedAnchor = false;
        // The anchor lies one link spacing along headDirection in the local space of the body
        // carrying the joint. The connected body is attached at its own origin.
        joint.anchor = headDirection * deltaDistance;
        joint.connectedAnchor = Vector2.zero;
        joint.useLimits = false;
        joint.breakForce = Mathf.Infinity;
        joint.breakTorque = Mathf.Infinity;
    }


    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerIsInside = true;
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerIsInside = false;
        }
    }
    protected override void FixedTick()
    {
        // Only an idle dog is switched. The state setter resets its countdown to chargingTime, and
        // the dog's own FixedTick continues from there.
        if (playerIsInside && doggo.state == SkeletonDoggoController.STATES.IDLE)
        {
            Debug.Log("Chain Controller asks for STATE TO CHARGING");
            doggo.state = SkeletonDoggoController.STATES.CHARGING;
        }
    }
}

/*
 * Guards a fast-moving rigidbody against passing through thin colliders between physics steps, and
 * forwards every trigger contact to the Game component on the object named GameController. Awake
 * measures the collider's smallest half-size. FixedUpdate raycasts along any step longer than
 * that, and on a hit it can pull the body back and reports the hit as if a trigger had fired.
 */
using UnityEngine;

public class CollisionObject : MonoBehaviour 
{
    public  LayerMask           layerMask;  
    public  bool                adjustPosition;
    
    private     float           minimumExtent;
    private     float           partialExtent;
    private     float           sqrMinimumExtent;

    public      float           skinWidth   = 0.1f; //probably doesn't need to be changed 

    private     Vector3         previousPosition;
    private     Rigidbody       myRigidbody;


    //initialize values  
    void Awake () 
    {
        myRigidbody = rigidbody;
        previousPosition = myRigidbody.position;
        // Uses the smallest of the three bounds extents, so motion shorter than the thinnest
        // half-size is left to normal physics. With an extent of 0.5 and skinWidth 0.1,
        // partialExtent is 0.45.
        minimumExtent = Mathf.Min (Mathf.Min (collider.bounds.extents.x, collider.bounds.extents.y), collider.bounds.extents.z);
        partialExtent = minimumExtent * (1.0f - skinWidth);
        sqrMinimumExtent = minimumExtent * minimumExtent;
    }

    void OnTriggerEnter(Collider other)
    {
        // Looks up GameController by name on every contact; if that object is absent,
        // GameObject.Find returns null and this line throws.
        GameObject.Find("GameController").GetComponent<Game>().FoundCollision(gameObject, other);
    }

    void FixedUpdate () 
    {
        //have we moved more than our minimum extent? 
        Vector3 movementThisStep = myRigidbody.position -previousPosition;
        float movementSqrMagnitude = movementThisStep.sqrMagnitude;
        
        // Squared lengths are compared so no square root is needed on every step; the root is
        // taken only once a raycast is needed.
        if (movementSqrMagnitude > sqrMinimumExtent) 
        {
            float movementMagnitude = Mathf.Sqrt(movementSqrMagnitude);
            RaycastHit hitInfo;
            
            //check for obstructions we might have missed 
            if (Physics.Raycast (previousPosition, movementThisStep, out hitInfo, movementMagnitude, layerMask.value)) 
            {
                // Hits on an object named CharacterRoot, or on this object itself, are ignored.
                if(hitInfo.collider.name != "CharacterRoot" && hitInfo.collider.gameObject != gameObject) 
                {
                    Common.logDebug("missed collision, compensating " + hitInfo.collider.name + " to " + gameObject + " " + movementMagnitude);
                    if(adjustPosition)
                        myRigidbody.position = hitInfo.point - (movementThisStep/movementMagnitude) * partialExtent;
                    OnTriggerEnter(hitInfo.collider);
                }
            }
        }
        // Updated on every step, hit or not, so the next check measures only one step's motion.
        previousPosition = myRigidbody.position;
    }
    
}

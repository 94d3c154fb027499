/*
 * Each frame, finds colliders overlapping this object's collider bounds that are not on the ground
 * layers, and tells physics to ignore collisions with them, so that only ground layers keep
 * colliding.
 */
using UnityEngine;

public class FloatingCharacter : MonoBehaviour
{
    [SerializeField]
    private float floatingHeight = 2.0f;
    [SerializeField]
    private float checkDistance = 0.5f;
    [SerializeField]
    private LayerMask groundLayerMask;
    private Collider collider;

    void Start()
    {
        collider = GetComponent<Collider>(); 
    }

    void Update()
    {
        CheckForNonGroundCollisions();

    }
    private void CheckForNonGroundCollisions()
    {
        // The query uses the bounds' half-size, which matches the collider's box, and the inverted
        // mask selects every layer except ground.
        Collider[] collisions = Physics.OverlapBox(collider.bounds.center, collider.bounds.extents, Quaternion.identity, ~groundLayerMask);
        foreach(var coll in collisions)
        {
            Physics.IgnoreCollision(collider, coll);
        }
    }
}

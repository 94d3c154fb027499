using UnityEngine;

/// <summary>
/// Overrides any rotation from physics, animation or parents every frame, leaving the object at -90
/// degrees about X.
/// </summary>
public class PreventRotation : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Keep the rotation fixed at (-90, 0, 0)
        transform.rotation = Quaternion.Euler(-90, 0, 0);
    }
}

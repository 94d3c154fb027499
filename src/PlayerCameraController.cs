/*
 * Fires a Cinemachine impulse from the serialized source, using the given vector as the impulse
 * velocity.
 */
using Cinemachine;
using Fusion;
using UnityEngine;

public class PlayerCameraController : MonoBehaviour
{
    [SerializeField] private CinemachineImpulseSource impulseSource;

    public void ShakeCamera(Vector3 shakeAmount)
    {
        impulseSource.GenerateImpulse(shakeAmount);        
    }
}

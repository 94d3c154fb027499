// Stand-in for Cinemachine (camera system): the impulse source records the impulses it is asked for.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public int impulseCount { get; private set; }
        public Vector3 lastImpulse { get; private set; }

        public void GenerateImpulse(Vector3 velocity)
        {
            impulseCount++;
            lastImpulse = velocity;
        }
    }
}

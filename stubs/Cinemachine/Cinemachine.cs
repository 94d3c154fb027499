// Stand-in for Cinemachine (camera system): the impulse source counts the impulses it is asked for,
// and the virtual camera keeps over the target it follows.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public int impulseCount { get; private set; }

        public void GenerateImpulse(Vector3 velocity)
        {
            impulseCount++;
        }
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;

        private void Update()
        {
            if (Follow != null)
            {
                transform.position = new Vector3(Follow.position.x, Follow.position.y, transform.position.z);
            }
        }
    }
}

// Stand-in for Sirenix.OdinInspector (Odin Inspector): a MonoBehaviour whose every instance field is serialized (Instantiate copies them all).
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : MonoBehaviour
    {
    }
}

// Stand-in for Sirenix.OdinInspector (Odin Inspector): SerializedMonoBehaviour, a plain MonoBehaviour here (what derives from it lives in a scene and is never instantiated).
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : MonoBehaviour
    {
    }
}

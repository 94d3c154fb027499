/*
 * Base for networked actions that each report their own delay between throws.
 */
using UnityEngine;
using Fusion;

public abstract class RightAction : NetworkBehaviour
{
    public abstract float GetDelayBetweenThrows();
}

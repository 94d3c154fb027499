/*
 * Base for networked left-hand actions, each reporting its bullet capacity, reload time and delay
 * between shots.
 */
using UnityEngine;
using Fusion;
using Cinemachine;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using DG.Tweening;

public abstract class LeftAction : NetworkBehaviour
{
    public abstract int GetMaxNumberOfBullets();
    public abstract float GetReloadTime();
    public abstract float GetDelayBetweenShots();
}

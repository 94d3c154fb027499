using Fusion;
using UnityEngine;

/// <summary>
/// The input a player sends each tick.
/// </summary>
public struct PlayerData : INetworkInput
{
    public float HorizontalInput;
    public Quaternion GunPivotRotation;
    public Vector2 MousePosition;
    public NetworkButtons NetworkButtons;
}

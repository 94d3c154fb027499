using UnityEngine;
using Fusion;

/// <summary>
/// Serializable so lists of it can be edited in the Inspector.
/// </summary>
[System.Serializable]
public class CharacterData
{
    public NetworkPrefabRef prefab;     // Prefab representing the character
    public Sprite characterImage;       // Image of the character
    public Sprite characterArmImage;    // Image of the character's arm
}

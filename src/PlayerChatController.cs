/*
 * Reports the chat field's focus, which tells whether the player is typing.
 */
using TMPro;
using UnityEngine;

public class PlayerChatController : MonoBehaviour
{
    [SerializeField] private TMP_InputField inputField;

    public bool IsTyping => inputField.isFocused;
}

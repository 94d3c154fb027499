/*
 * References to one room entry's name label, player count label and entry button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RoomEntryUI : MonoBehaviour
{
    [SerializeField]
    public TMP_Text roomNameText;
    [SerializeField]
    public TMP_Text numberOfPlayersText;
    [SerializeField]
    public Button entryRoomBtn;
}

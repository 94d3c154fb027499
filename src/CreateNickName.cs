/*
 * Lets the lobby player change their nickname. Awake registers this panel with GlobalManagers and
 * fills the label and input with the current nickname, and Start keeps the button disabled until
 * the input has text. A click runs a coroutine that asks NetworkRunnerController to set the name,
 * refreshes the label, shows a success or failure label, opens the middle section panel on success
 * and hides both labels six seconds later.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateNickName : LobbyPanelBase
{
    #region Vars

    [Header("CreateNickNamePanel Vars")]
    [SerializeField] private TMP_Text playerNickNameTMP = null; // Text for local player nickname
    [SerializeField] private TMP_InputField inputField = null;  // Input field for nickname
    [SerializeField] private GameObject correctChangeNickNameLabel = null;
    [SerializeField] private GameObject incorrectChangeNickNameLabel = null;
    [SerializeField] private TMP_Text changeErrorText = null;
    [SerializeField] private Button changeNicknameBtn = null;
    private const int MIN_CHAR_FOR_NICKNAME = 1;


    #endregion

    #region Unity Functions

    private void Awake()
    {
        if (GlobalManagers.Instance != null)
        {
            GlobalManagers.Instance.CreateNickName = this;
        }

        playerNickNameTMP.text = GlobalManagers.Instance.NetworkRunnerController.LocalPlayerNickname;
        inputField.text = GlobalManagers.Instance.NetworkRunnerController.LocalPlayerNickname;
    }

    /// <summary>
    /// Returns the constant 1.
    /// </summary>
    public int GetMinCharForNickname()
    {
        return MIN_CHAR_FOR_NICKNAME;
    }

    private void Start()
    {
        // Stays disabled until the input changes to at least MIN_CHAR_FOR_NICKNAME characters,
        // which is one.
        changeNicknameBtn.interactable = false;
        changeNicknameBtn.onClick.AddListener(OnClickCreateNickname);
        inputField.onValueChanged.AddListener(OnInputValueChanged);
    }


    private void OnInputValueChanged(string arg0)
    {
        // Counts raw characters, so a single space enables the button.
        changeNicknameBtn.interactable = arg0.Length >= MIN_CHAR_FOR_NICKNAME;
    }

    private void OnClickCreateNickname()
    {
        StartCoroutine(TryChangeNickName());
    }

    private System.Collections.IEnumerator TryChangeNickName()
    {
        var newNickName = inputField.text;
        var success = GlobalManagers.Instance.NetworkRunnerController.SetPlayerNickname(newNickName);

        // Read back from the controller, so after a failure the label still shows the unchanged
        // nickname.
        playerNickNameTMP.text = GlobalManagers.Instance.NetworkRunnerController.LocalPlayerNickname;

        correctChangeNickNameLabel.SetActive(success);
        incorrectChangeNickNameLabel.SetActive(!success);

        if (!success)
        {
            changeErrorText.text = "NickName change failed. Please try again.";
        }
        else
        {
            // The panel switch runs before the wait below.
            lobbyUIManager.ShowPanel(LobbyPanelType.MiddleSectionPanel);
        }

        // Real time, so a changed Time.timeScale does not affect when the labels are hidden.
        yield return new WaitForSecondsRealtime(6);

        correctChangeNickNameLabel.SetActive(false);
        incorrectChangeNickNameLabel.SetActive(false);
    }

    #endregion
}

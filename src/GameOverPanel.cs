/*
 * Shows the end-of-match panel when the game manager raises its game-over event, displays the
 * winner message, and labels one action button according to the outcome. Clicking that button
 * activates the bonus panel if the local player is the recorded winner, and otherwise shuts down
 * the network runner. The handler is subscribed in Start and removed in OnDestroy, but only while
 * the global managers still exist.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class GameOverPanel : MonoBehaviour
{
    [SerializeField] private Button actionButton;
    [SerializeField] private TMP_Text actionButtonText;
    [SerializeField] private GameObject childObj;
    [SerializeField] private TMP_Text winnerText;
    [SerializeField] private GameObject claimBonusPanel;

    // Start is called before the first frame update
    void Start()
    {
        GlobalManagers.Instance.GameManager.OnGameIsOver += OnMatchIsOver;

        actionButton.onClick.AddListener(OnActionButtonClicked);

        //claim bonus initial data
        claimBonusPanel.SetActive(false);
        claimBonusPanel.transform.localScale = Vector3.zero;
    }

    private void OnMatchIsOver()
    {
        childObj.SetActive(true);
        winnerText.text = GlobalManagers.Instance.GameManager.WinnerMessage;

        // Either of these two fixed messages means there is no playable result, so the button
        // reads "Return to Lobby" without checking the winner.
        if(GlobalManagers.Instance.GameManager.WinnerMessage == "NO GAME" || GlobalManagers.Instance.GameManager.WinnerMessage == "Detected Unauthorized User, No Game") { 
            actionButtonText.text = "Return to Lobby";
        } else
        {
            //bonus button text
            if (GlobalManagers.Instance.GameManager.Winner == GlobalManagers.Instance.NetworkRunnerController.GetNetworkRunnerInstance().LocalPlayer)
            {
                actionButtonText.text = "Claim Bonus";
            }
            else
            {
                actionButtonText.text = "Return to Lobby";
            }
        }
    }

    private void OnActionButtonClicked()
    {
        //bonus setting
        if (GlobalManagers.Instance.GameManager.Winner == GlobalManagers.Instance.NetworkRunnerController.GetNetworkRunnerInstance().LocalPlayer)
        {
            claimBonusPanel.SetActive(true);
        }
        else
        {
            GlobalManagers.Instance.NetworkRunnerController.ShutDownRunner();
        }
    }

    private void OnDestroy()
    {
        // Unity's overloaded bool check treats destroyed managers as false, so unsubscribing is
        // skipped once they are gone.
        if (GlobalManagers.Instance && GlobalManagers.Instance.GameManager)
        {
            GlobalManagers.Instance.GameManager.OnGameIsOver -= OnMatchIsOver;
        }
    }
}

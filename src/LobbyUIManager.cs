/*
 * Start passes this manager to each panel's InitPanel, then spawns the loading canvas. ShowPanel
 * shows only the first panel whose PanelType matches, and does nothing when no panel has that
 * type.
 */
using UnityEngine;


/// <summary>
///   This class handles the lobby UI panels.
/// </summary>
public class LobbyUIManager : MonoBehaviour
{
    [SerializeField]
    private LoadingCanvasController loadingCanvasControllerPrefab;
    [SerializeField]
    private LobbyPanelBase[] lobbyPanels;

    private void Start()
    {
        
        foreach (var lobbyPanel in lobbyPanels)
        {
            lobbyPanel.InitPanel(this);
        }
        Instantiate(loadingCanvasControllerPrefab);

    }


    public void ShowPanel(LobbyPanelBase.LobbyPanelType type)
    {

        foreach (var lobbyPanel in lobbyPanels)
        {
            if (lobbyPanel.PanelType == type)
            {
                lobbyPanel.ShowPanel();
                return;
            }
        }
    }

}

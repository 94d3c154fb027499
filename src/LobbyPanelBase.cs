using DG.Tweening;
using UnityEngine;

/// <summary>
/// A panel of the lobby that LobbyUIManager can show by its type.
/// </summary>
public class LobbyPanelBase : MonoBehaviour
{
    public enum LobbyPanelType
    {
        CreateNicknamePanel,
        MiddleSectionPanel
    }

    [SerializeField] private LobbyPanelType panelType;

    public LobbyPanelType PanelType => panelType;

    protected LobbyUIManager lobbyUIManager;

    public void InitPanel(LobbyUIManager uiManager)
    {
        lobbyUIManager = uiManager;
    }

    public void ShowPanel()
    {
        gameObject.SetActive(true);
        transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
    }
}

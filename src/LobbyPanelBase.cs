using DG.Tweening;
using UnityEngine;

/// <summary>
/// A panel of the lobby that LobbyUIManager can show by its type.
/// </summary>
public class LobbyPanelBase : MonoBehaviour
{
    public enum LobbyPanelType
    {
        None,
        CreateNicknamePanel,
        MiddleSectionPanel
    }

    [field: SerializeField] public LobbyPanelType PanelType { get; private set; }

    protected LobbyUIManager lobbyUIManager;

    public virtual void InitPanel(LobbyUIManager uiManager)
    {
        lobbyUIManager = uiManager;
    }

    public void ShowPanel()
    {
        gameObject.SetActive(true);
        transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
    }
}

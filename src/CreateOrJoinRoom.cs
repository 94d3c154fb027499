/*
 * Drives the lobby screen for starting a network session: joining a random session, hosting a
 * named room from a sub-panel, or joining a listed room. Each path ends in StartGame on the
 * NetworkRunnerController taken from GlobalManagers, which receives a mode, a room name and a
 * player limit. The player limit comes from four count buttons and defaults to two. Room name
 * length gates both the create button and CreateRoom itself.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateOrJoinRoom : LobbyPanelBase
{
    [SerializeField] private Button joinRandomRoomBtn;
    [SerializeField] private Button createRoomBtn;
    [SerializeField] private Button closeRoomBtn;
    [SerializeField] private Button createAndJoinRoomBtn;

    /// <summary>
    /// Room names shorter than two characters are rejected twice: the create button is disabled,
    /// and CreateRoom checks the length again.
    /// </summary>
    [SerializeField] private const int MIN_CHAR_FOR_ROOMNAME = 2;
    [Header("CreateRoomPanel Vars")]
    [SerializeField] private GameObject createRoomPanel;
    [SerializeField] private TMP_InputField createRoomInputField;
    [SerializeField] private Button button1;
    [SerializeField] private Button button2;
    [SerializeField] private Button button3;
    [SerializeField] private Button button4;

    [SerializeField] private Sprite defaultButtonBGSprite;
    [SerializeField] private Sprite selectedButtonBGSprite;

    public enum PlayerCount
    {
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4
    }

    /// <summary>
    /// This is the player limit passed to StartGame when hosting; Start sets it again through
    /// button2.
    /// </summary>
    private int numberOfPlayers = 2;
    private Button selectedButton;

    public GameObject roomListPanel;
    public GameObject roomEntryPrefab;
    private NetworkRunnerController networkRunnerController;
    [SerializeField]
    private LoadingCanvasController loadingCanvasControllerPrefab;

    void Awake()
    {
        // Registering only when the singleton exists means this panel is reachable through
        // GlobalManagers.Instance after Awake.
        if (GlobalManagers.Instance != null)
        {
            GlobalManagers.Instance.CreateOrJoinRoom = this;
        }
    }

    void Start()
    {
        networkRunnerController = GlobalManagers.Instance.NetworkRunnerController;

        joinRandomRoomBtn.onClick.AddListener(JoinRandomRoom);
        createRoomBtn.onClick.AddListener(OpenCreateRoomPanel);
        closeRoomBtn.onClick.AddListener(CloseCreateRoomPanel);
        createAndJoinRoomBtn.onClick.AddListener(() => CreateRoom(GameMode.Host, createRoomInputField.text));
        createRoomInputField.onValueChanged.AddListener(OnInputValueChanged);
        // The button stays disabled until typing reaches the minimum length, because the field
        // starts empty.
        createAndJoinRoomBtn.interactable = false;

        // Two is marked as the default before any click, so button2 shows the selected sprite from
        // the start.
        SetNumberOfPlayers(PlayerCount.Two, button2);
        button1.onClick.AddListener(() => SetNumberOfPlayers(PlayerCount.One, button1));
        button2.onClick.AddListener(() => SetNumberOfPlayers(PlayerCount.Two, button2));
        button3.onClick.AddListener(() => SetNumberOfPlayers(PlayerCount.Three, button3));
        button4.onClick.AddListener(() => SetNumberOfPlayers(PlayerCount.Four, button4));
        Instantiate(loadingCanvasControllerPrefab);

        // The panel starts collapsed at zero scale, with the create sub-panel hidden.
        gameObject.transform.localScale = Vector3.zero;
        createRoomPanel.SetActive(false);
    }

    void SetNumberOfPlayers(PlayerCount count, Button clickedButton)
    {
        numberOfPlayers = (int)count;
        selectedButton = clickedButton;
        UpdateButtonVisuals();
    }

    void UpdateButtonVisuals()
    {
        Button[] buttons = { button1, button2, button3, button4 };
        foreach (var button in buttons)
        {
            Image buttonImage = button.GetComponent<Image>();
            // Only the button matching selectedButton gets the highlighted sprite; every other
            // button is reset, so an earlier selection is cleared.
            if (button == selectedButton)
            {
                buttonImage.sprite = selectedButtonBGSprite;
            }
            else
            {
                buttonImage.sprite = defaultButtonBGSprite;
            }
        }
    }

    public void JoinRoom(SessionInfo session)
    {
        networkRunnerController.StartGame(GameMode.Client, session.Name, 2);
    }

    private void CreateRoom(GameMode mode, string field)
    {
        // For example, "A" (length 1) starts nothing, while "AB" (length 2) starts a session named
        // AB for numberOfPlayers players.
        if (field.Length >= MIN_CHAR_FOR_ROOMNAME)
        {
            networkRunnerController.StartGame(mode, field, numberOfPlayers);
        }
    }

    private void JoinRandomRoom()
    {
        networkRunnerController.StartGame(GameMode.AutoHostOrClient, string.Empty, 2);
    }

    void OpenCreateRoomPanel()
    {
        createRoomPanel.SetActive(true);
        // The panel grows from its current scale to 0.95 over 0.3 seconds, and OutBack makes it
        // overshoot slightly before settling.
        createRoomPanel.transform.DOScale(new Vector3(0.95f, 0.95f, 1), 0.3f).SetEase(Ease.OutBack);
    }

    public void CloseCreateRoomPanel()
    {
        createRoomPanel.transform.DOScale(new Vector3(0.0f, 0.0f, 0f), 0.3f).SetEase(Ease.OutBack);
        createRoomPanel.SetActive(false);
    }

    void OnInputValueChanged(string arg0)
    {
        createAndJoinRoomBtn.interactable = arg0.Length >= MIN_CHAR_FOR_ROOMNAME;
    }

    public void CreateRoomList(List<SessionInfo> sessionList)
    {
        // Old rows are removed first, so repeated calls don't stack duplicate entries.
        ClearRoomList();
        foreach (SessionInfo session in sessionList)
        {
            CreateRoomEntryUI(session);
        }
    }

    public void CreateRoomEntryUI(SessionInfo session)
    {
        GameObject entry = Instantiate(roomEntryPrefab, roomListPanel.transform);
        var entryComponent = entry.GetComponent<RoomEntryUI>();
        entryComponent.roomNameText.text = session.Name.ToString();
        entryComponent.numberOfPlayersText.text = $"{session.PlayerCount}/{session.MaxPlayers}";
        // The lambda captures this session, so each row joins the room it was built for.
        entryComponent.entryRoomBtn.onClick.AddListener(() => JoinRoom(session));

        // Full rooms, for example 4/4, still get a row, but its button can't be clicked.
        if (session.PlayerCount >= session.MaxPlayers)
        {
            entryComponent.entryRoomBtn.interactable = false;
        }
    }

    public void ClearRoomList()
    {
        // Destroy is deferred to the end of the frame, so removed rows are still children until
        // then.
        foreach (Transform child in roomListPanel.transform)
        {
            Destroy(child.gameObject);
        }
    }
}

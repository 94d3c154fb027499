using UnityEngine;

/// <summary>
/// Holds the managers that live across scenes; the scenes' own managers register themselves here.
/// </summary>
public class GlobalManagers : MonoBehaviour
{
    public static GlobalManagers Instance { get; private set; }

    [SerializeField] private NetworkRunnerController networkRunnerController;
    [SerializeField] private ObjectPoolingManager objectPoolingManager;

    public NetworkRunnerController NetworkRunnerController => networkRunnerController;
    public ObjectPoolingManager ObjectPoolingManager => objectPoolingManager;

    public GameManager GameManager { get; set; }
    public CreateNickName CreateNickName { get; set; }
    public CreateOrJoinRoom CreateOrJoinRoom { get; set; }
    public PlayerSpawnerController PlayerSpawnerController { get; set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // The lobby scene brings its own copy each time it loads; the first one stays.
            Destroy(gameObject);
        }
    }
}

/*
 * Shows this canvas from the moment a game start begins until it ends, by listening to the two
 * events the shared runner controller raises around StartGame. It starts hidden and removes its
 * handlers when destroyed.
 */
using UnityEngine;

/// <summary>
/// A canvas shown while a game is being started and hidden when the start ends.
/// </summary>
public class LoadingCanvasController : MonoBehaviour
{
    private Canvas canvas;
    private NetworkRunnerController networkRunnerController;

    private void Awake()
    {
        canvas = GetComponent<Canvas>();
        canvas.enabled = false;
        networkRunnerController = GlobalManagers.Instance.NetworkRunnerController;
        networkRunnerController.OnStartedRunnerConnection += OnStartedRunnerConnection;
        networkRunnerController.OnStartGameFinished += OnStartGameFinished;
    }

    private void OnStartedRunnerConnection()
    {
        canvas.enabled = true;
    }

    private void OnStartGameFinished()
    {
        canvas.enabled = false;
    }

    private void OnDestroy()
    {
        // Removing the handlers keeps the long-lived controller from calling into this destroyed
        // canvas on a later game start.
        if (networkRunnerController != null)
        {
            networkRunnerController.OnStartedRunnerConnection -= OnStartedRunnerConnection;
            networkRunnerController.OnStartGameFinished -= OnStartGameFinished;
        }
    }
}

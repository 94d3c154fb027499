/*
 * Wires the two action buttons to open a shared list panel. The panel is refilled with the actions
 * the inventory owns for the chosen side, named and pictured from the user's collections. The two
 * Change methods put the picked action's picture and name on its button and close the list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The left and right action buttons of the character select panel. Each opens the list of the
/// owned actions of its side; the equipped one shows on the button.
/// </summary>
public class SelectActions : MonoBehaviour
{
    [SerializeField] private UserAssetManager userAssetManager;
    [SerializeField] private Inventory inventory;
    [SerializeField] private ActionContentUI actionContentUIPrefab;
    [SerializeField] private GameObject actionListPanel;
    [SerializeField] private Transform actionListContent;
    [SerializeField] private Button leftActionButton;
    [SerializeField] private Image leftActionImage;
    [SerializeField] private TMP_Text leftActionText;
    [SerializeField] private Button rightActionButton;
    [SerializeField] private Image rightActionImage;
    [SerializeField] private TMP_Text rightActionText;

    private void Start()
    {
        actionListPanel.SetActive(false);
        leftActionButton.onClick.AddListener(() => OpenActionList(true));
        rightActionButton.onClick.AddListener(() => OpenActionList(false));
    }

    private async void OpenActionList(bool isLeftAction)
    {
        actionListPanel.SetActive(true);
        // Old entries are removed first so the list shows one side only. Destroy takes effect at
        // the end of the frame, so iterating the children while destroying them is fine.
        foreach (Transform child in actionListContent)
        {
            Destroy(child.gameObject);
        }

        var ownedActions = isLeftAction ? inventory.GetLeftActions() : inventory.GetRightActions();
        foreach (var collection in await userAssetManager.GetCollectionInfo())
        {
            // A collection is listed only when the prefab its name maps to is among the owned
            // actions of that side.
            if (ownedActions.Contains(inventory.GetPrefabRefByName(collection.collectionName)))
            {
                var entry = Instantiate(actionContentUIPrefab, actionListContent);
                entry.Init(collection.collectionName, collection.collectionImage, isLeftAction, null);
            }
        }
    }

    public void ChangeLeftActionButtonUI(Sprite sprite, string actionName)
    {
        leftActionImage.sprite = sprite;
        leftActionText.text = actionName;
        actionListPanel.SetActive(false);
    }

    public void ChangeRightActionButtonUI(Sprite sprite, string actionName)
    {
        rightActionImage.sprite = sprite;
        rightActionText.text = actionName;
        actionListPanel.SetActive(false);
    }
}

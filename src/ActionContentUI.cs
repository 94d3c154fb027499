/*
 * Shows one action as a button with a label and a downloaded image, and equips that action when
 * clicked. Init starts the image download, sets the label and the side flag, and the callback
 * later reports whether the download worked. On click, the label text serves as the action name
 * for the left or right equip call on Inventory and for the matching SelectActions button update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ActionContentUI : MonoBehaviour
{
    public System.Action<bool> onImageLoaded;
    [SerializeField]
    private TMP_Text text;
    [SerializeField]
    private Image image;
    private Inventory inventory;
    private SelectActions selectActions;
    [SerializeField]
    private Button equipButton;
    /// <summary>
    /// Serialized default, replaced only when a download succeeds, so a failed download leaves this
    /// sprite for the equip click.
    /// </summary>
    [SerializeField]
    private Sprite sprite;

    private bool isLeftAction;

    private void Start()
    {
        inventory = FindObjectOfType<Inventory>();
        selectActions = FindObjectOfType<SelectActions>();

        equipButton.onClick.AddListener(OnEquipButtonClick);

    }

    public void Init(string buttonText, string imageUrl, bool isLeftAction, System.Action<bool> onImageLoadedCallback)
    {
        // The coroutine yields at SendWebRequest before the callback could run, so assigning
        // onImageLoaded afterwards still takes effect.
        StartCoroutine(LoadImage(imageUrl));
        text.text = buttonText;
        this.isLeftAction = isLeftAction;
        this.onImageLoaded = onImageLoadedCallback;
    }


    IEnumerator LoadImage(string imageUrl)
    {
        using UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(imageUrl);
        yield return www.SendWebRequest();

        if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
        {
            var texture = UnityEngine.Networking.DownloadHandlerTexture.GetContent(www);
            // Convert Texture2D to Sprite
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            // Set the Sprite to the UI Image
            image.sprite = sprite;
            onImageLoaded?.Invoke(true); // Notify that the image has been successfully loaded
        }
        else
        {
            Debug.LogError("Failed to load image: " + www.error);
            onImageLoaded?.Invoke(false); // Notify that the image failed to load
        }
    }



    private void OnEquipButtonClick()
    {
        Debug.Log("Equipping action: " + text.text + " (isLeftAction: " + isLeftAction + ")");

        // The flag comes from Init, so clicking before Init equips a right action.
        if (isLeftAction)
        {
            inventory.EquipLeftAction(text.text);
            selectActions.ChangeLeftActionButtonUI(sprite, text.text);
        }
        else
        {
            inventory.EquipRightAction(text.text);
            selectActions.ChangeRightActionButtonUI(sprite, text.text);
        }
    }
}

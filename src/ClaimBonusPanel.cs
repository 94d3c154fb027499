/*
 * Shows a popup that, when the scene starts, asks the user asset manager to send a random asset,
 * then looks up that asset and its collection and shows the collection's name and image. Start
 * hooks up the lobby button, finds the manager in the scene and opens the panel. ClaimBonus then
 * runs awaited calls in order, each using the previous result, and passes the image URL to the
 * LoadImage coroutine. A loading panel shows only while the send and the asset lookup are pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using AssetLayer.SDK.Assets;
using AssetLayer.SDK.Collections;
using UnityEngine.Networking;

public class ClaimBonusPanel : MonoBehaviour
{
    [SerializeField] private Button returnToLobbyButton;
    [SerializeField] private TMP_Text assetNameText;
    [SerializeField] private Image assetImage;
    [SerializeField] private GameObject loadingMessagePanel;
    [SerializeField] private UserAssetManager userAssetManager;

    void Start()
    {
        returnToLobbyButton.onClick.AddListener(ReturnToLobby);

        // Whatever is found here replaces the inspector-assigned manager before ClaimBonus uses
        // it.
        userAssetManager = GameObject.FindObjectOfType<UserAssetManager>();
        OpenClaimBonusPanel();
    }


    /// <summary>
    /// ポップアップを開いて、ボーナスを受け取る
    /// </summary>
    void OpenClaimBonusPanel(){
        gameObject.SetActive(true);
        // Scales to full size over 0.2 seconds with an overshooting ease; the claim starts without
        // waiting for the tween.
        gameObject.transform.DOScale(new Vector3(1f, 1f, 1f), 0.2f).SetEase(Ease.OutBack);
        ClaimBonus();
    }

    async void ClaimBonus()
    {
        loadingMessagePanel.SetActive(true);
        SendAssetResponseBody sendAssetResponse = await userAssetManager.SendRandomAsset();
        // A null send response skips the asset lookup, so the failure text below covers both a
        // failed send and a failed lookup.
        Asset asset = sendAssetResponse == null ? null : await userAssetManager.GetAssetInfo(sendAssetResponse.assetId);
        loadingMessagePanel.SetActive(false);
        if (asset != null)
        {
            List<Collection> collections = await userAssetManager.GetCollectionInfoById(asset.collectionId);
            assetNameText.text = collections[0].collectionName;
            StartCoroutine(LoadImage(collections[0].collectionImage));
        }
        else
        {
            assetNameText.text = "Failed to claim bonus. Please take a picture of this screen and contact @ExampleSupport(X).";
        }
    }

    IEnumerator LoadImage(string imageUrl)
    {
        using (UnityWebRequest unityWebRequest = UnityWebRequestTexture.GetTexture(imageUrl))
        {
            yield return unityWebRequest.SendWebRequest();
            if (unityWebRequest.result == UnityWebRequest.Result.Success)
            {
                Texture2D texture = ((DownloadHandlerTexture)unityWebRequest.downloadHandler).texture;
                // Vector2.zero places the sprite's pivot at its bottom-left corner.
                assetImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }
            else
            {
                Debug.LogError("Failed to load image: " + unityWebRequest.error);
            }
        }
    }

    void ReturnToLobby()
    {
        // Fusionになってからはシーン越しにリアルタイムオブジェクトを保持できない
        // => シーンをリロードするたびに、ルーム作り直す必要がある
        GlobalManagers.Instance.NetworkRunnerController.ShutDownRunner();
    }
}

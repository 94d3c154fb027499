using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Fusion;

/// <summary>
/// Lets the player step through owned characters, shows a preview and writes the choice to
/// Inventory.selectedCharacter.
/// </summary>
public class CharacterSelect : MonoBehaviour
{
    [SerializeField]
    private Inventory inventory;      // Reference to Inventory script
    [SerializeField]
    private Transform characterDisplayParent; // Parent GameObject for character visual representation
    [SerializeField]
    private Button leftButton; // Button for selecting left character
    [SerializeField]
    private Button rightButton; // Button for selecting right character
    [SerializeField]
    private List<string> characterNames = new List<string>(); // List of character names
    [SerializeField]
    private int currentIndex = 0; // Index of the currently displayed character

    private GameObject currentCharacterImageInstance; // Instance of the character image GameObject

    private void Start()
    {
        // Find the Inventory object in the scene using FindObjectOfType
        inventory = FindObjectOfType<Inventory>();

        // Initialize character select visuals
        InitializeCharacterSelectVisual();

        // Initialize selection
        UpdateCharacterSelection();

        // Subscribe to the click events of the left and right buttons
        leftButton.onClick.AddListener(OnLeftButtonClicked);
        rightButton.onClick.AddListener(OnRightButtonClicked);
    }

    // Function to initialize character select visuals
    public void InitializeCharacterSelectVisual()
    {
        characterNames = inventory.GetPlayerPrefabs();
        // Ensure there are no duplicates in the character names list before an index is taken
        RemoveDuplicateNames();

        // An existing selection wins. Otherwise "Fox" is used; index 0 when the name is absent.
        if (inventory.selectedCharacter != NetworkPrefabRef.Empty)
        {
            string prefabName = inventory.GetPrefabName(inventory.selectedCharacter);
            currentIndex = characterNames.IndexOf(prefabName);
        }
        else
        {
            // Default to "Fox" or the first character if "Fox" is not found
            currentIndex = characterNames.IndexOf("Fox");
        }
        if (currentIndex == -1)
        {
            currentIndex = 0;
        }
    }

    // Remove duplicate names from the characterNames list
    public void RemoveDuplicateNames()
    {
        // Keeps one copy of each name.
        HashSet<string> uniqueNames = new HashSet<string>(characterNames);
        characterNames = new List<string>(uniqueNames);
    }

    public void RemoveInvalidCharacterName()
    {
        // Drops null and empty names, such as ones for prefabs without a name.
        characterNames.RemoveAll(name => string.IsNullOrEmpty(name));
    }

    // Function to handle left button click
    private void OnLeftButtonClicked()
    {
        if (characterNames.Count == 0)
        {
            return;
        }
        // Move to the previous character
        currentIndex = (currentIndex - 1 + characterNames.Count) % characterNames.Count;
        UpdateCharacterSelection();
    }

    // Function to handle right button click
    private void OnRightButtonClicked()
    {
        if (characterNames.Count == 0)
        {
            return;
        }
        // Move to the next character
        currentIndex = (currentIndex + 1) % characterNames.Count;
        UpdateCharacterSelection();
    }

    // Function to update character selection based on the current index
    private void UpdateCharacterSelection()
    {
        // With no names, nothing is shown and the current selection stays as it is.
        if (characterNames.Count > 0)
        {
            // Get the character name at the current index
            string selectedCharacterName = characterNames[currentIndex];
            // Call the existing function to handle character selection
            OnCharacterSelected(selectedCharacterName);
        }
    }

    // Function to handle character selection
    private void OnCharacterSelected(string selectedCharacterName)
    {
        // Destroy the previous instance of the character image if it exists
        if (currentCharacterImageInstance != null)
        {
            // Only one preview instance exists at a time.
            Destroy(currentCharacterImageInstance);
        }

        // Instantiate the character image prefab and parent it to the characterDisplayParent
        GameObject characterImagePrefab = Resources.Load<GameObject>("CharacterImagePrefabs/" + selectedCharacterName);
        if (characterImagePrefab != null)
        {
            currentCharacterImageInstance = Instantiate(characterImagePrefab, characterDisplayParent);
            currentCharacterImageInstance.transform.localPosition = Vector3.zero;
            // Selection is stored only when a preview prefab exists, so a character without one is
            // never selected.
            inventory.selectedCharacter = inventory.GetPrefabRefByName(selectedCharacterName);
        }
        else
        {
            Debug.LogWarning("CharacterImagePrefab not found for " + selectedCharacterName);
        }
    }
}

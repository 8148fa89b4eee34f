using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using TMPro;

public class CreateAndJoinRooms : MonoBehaviourPunCallbacks
{
    public TMP_InputField createInput;
    public TMP_InputField joinInput;
    public GameObject CharacterSelectionScreen;
    /// <summary>
    /// CreateRoom or JoinRoom sets this before a card is picked, and getIntoRoom reads it to choose
    /// between creating and joining.
    /// </summary>
    private bool Create;
    public int PrefabIndex;

    // Images for each card
    public Image NacionalImage;
    public Image MillosImage;
    public Image JuniorImage;

    // Variable to check which card is selected
    public bool NacionalSelected;
    public bool MillosSelected;
    public bool JuniorSelected;

    public void CreateRoom() {
        Create = true;
        CharacterSelectionScreen.SetActive(true);
    }

    public void JoinRoom() {
        Create = false;
        CharacterSelectionScreen.SetActive(true);
    }

    /// <summary>
    /// A card can be chosen only while neither other card is flagged. The index goes to
    /// SpawnPlayers, which uses it to pick from its prefabs and clip arrays.
    /// </summary>
    public void Nacional() {
        // Finds the image to modify "ImageBrandy"
        NacionalImage = GameObject.Find("ImageBrandy").GetComponent<Image>();

        // Check if MillosSelected and JuniorSelected are false
        if (!MillosSelected && !JuniorSelected) {
            NacionalImage.sprite = Resources.Load<Sprite>("brandy"); // Load the selected image
            NacionalSelected = true; // Sets the variable NacionalSelected to true
            PrefabIndex = 0;  // Sets PrefabIndex to 0 to spawn the
            // PlayerPrefs carries the choice into the Game scene, where SpawnPlayers reads it back
            // with GetInt.
            PlayerPrefs.SetInt("PrefabIndex", PrefabIndex);
            getIntoRoom();
        }
    }

    public void Millos() {
        // Finds the image to modify "ImageDiego"
        MillosImage = GameObject.Find("ImageDiego").GetComponent<Image>();

        // Check if NacionalSelected and JuniorSelected are false
        if (!NacionalSelected && !JuniorSelected) {
            MillosImage.sprite = Resources.Load<Sprite>("diesex"); // Load the selected image
            PrefabIndex = 1;
            PlayerPrefs.SetInt("PrefabIndex", PrefabIndex);  // Sets PrefabIndex to 1 to spawn the
            getIntoRoom();
            MillosSelected = true; // Sets the variable MillosSelected to true
        }
    }

    public void Junior() {
        // Finds the image to modify "ImageFelipe"
        JuniorImage = GameObject.Find("ImageFelipe").GetComponent<Image>();

        // Check if NacionalSelected and MillosSelected are false
        if (!NacionalSelected && !MillosSelected) {
            JuniorImage.sprite = Resources.Load<Sprite>("felipe"); // Load the selected image
            PrefabIndex = 2;
            PlayerPrefs.SetInt("PrefabIndex", PrefabIndex);  // Sets PrefabIndex to 2 to spawn the
            getIntoRoom();
            JuniorSelected = true; // Sets the variable JuniorSelected to true
        }
    }

    /// <summary>
    /// The room name is taken as typed from the field that matches the chosen mode. The outcome
    /// arrives in OnJoinedRoom.
    /// </summary>
    public void getIntoRoom() {
        if(Create){
            PhotonNetwork.CreateRoom(createInput.text);
        } else {
            PhotonNetwork.JoinRoom(joinInput.text);
        }
    }

    public override void OnJoinedRoom() {
        // Both the creator and the joiner reach this point, because creating a room also joins it.
        PhotonNetwork.LoadLevel("Game");
    }
}

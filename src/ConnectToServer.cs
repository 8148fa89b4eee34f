/*
 * Connects to Photon with the project settings while the loading screen is shown, joins the
 * default lobby once the master server answers, then swaps in the lobby screen and enables the
 * room-creation object.
 */
using UnityEngine;
using Photon.Pun;


public class ConnectToServer : MonoBehaviourPunCallbacks
{
    public GameObject LoadingScreen;
    public GameObject LobbyScreen;
    public GameObject CharacterSelectionScreen;

    public GameObject ConnectToServerScript;
    public GameObject CreateAndJoinRoomsScript;

    void Start()
    {
        
        LobbyScreen.SetActive(false);
        CharacterSelectionScreen.SetActive(false);
        LoadingScreen.SetActive(true);
        PhotonNetwork.ConnectUsingSettings();
    }

    public override void OnConnectedToMaster() {
        PhotonNetwork.JoinLobby();
    }

    public override void OnJoinedLobby() {
        LoadingScreen.SetActive(false);
        LobbyScreen.SetActive(true);
        CreateAndJoinRoomsScript.SetActive(true);
        // Deactivating its own holder object ends this script's part once the lobby is reached.
        ConnectToServerScript.SetActive(false);
    }
}

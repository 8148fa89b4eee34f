/*
 * Spawns this client's fighter when the game scene starts inside a Photon room. It ensures the
 * room has a PlayerCount custom property, picks a spawn point from how many players are present,
 * network-instantiates the prefab chosen during character selection and aims the virtual camera at
 * it. It then plays that fighter's clip, hands the camera to the new PlayerController and
 * broadcasts an RPC that raises the room's player count.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Cinemachine;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class SpawnPlayers : MonoBehaviour
{
    public GameObject[] prefabs;
    public AudioClip[] clip;
    private GameObject instantiatedPlayer;
    public CinemachineVirtualCamera virtualCamera;
    private const string PlayerCountKey = "PlayerCount";
    //Variable pa contro de jugadores
    private int playerCount;

    private PhotonView photonView;
    private GameObject localplayer;

    void Start()
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }

        // Set the initial player count if not already set
        if (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(PlayerCountKey))
        {
            Hashtable initialProperties = new Hashtable
            {
                { PlayerCountKey, 0 }
            };
            PhotonNetwork.CurrentRoom.SetCustomProperties(initialProperties);
        }   

        playerCount = PhotonNetwork.PlayerList.Length;

       
        // Instantiate a new player for the joining client
        QualitySettings.vSyncCount = 0;
        // vSyncCount must be 0 for targetFrameRate to take effect.
        Application.targetFrameRate = 30;
        // Revise that selects the correct player model
        int prefabIndex = PlayerPrefs.GetInt("PrefabIndex");
        Vector3 postion;
        // The first player in the room spawns at (8,2,3); any other count uses (-7,2,3).
        if(playerCount==1){
            postion = new Vector3(8, 2, 3);
        }else
        {  
            postion = new Vector3(-7, 2, 3);
        }
        // PhotonNetwork.Instantiate loads by name from Resources, so each prefab must exist there
        // under the same name.
        instantiatedPlayer = PhotonNetwork.Instantiate(prefabs[prefabIndex].name, postion, Quaternion.identity);
        virtualCamera.Follow = instantiatedPlayer.transform.Find("FollowTarget");
        PlayerController Playercontroller = instantiatedPlayer.GetComponent<PlayerController>();

        AudioSource controlAudio = virtualCamera.GetComponent<AudioSource>();
        controlAudio.clip = clip[prefabIndex];
        controlAudio.Play();
        
        
        Playercontroller.mainCamera = virtualCamera;

        localplayer = GameObject.Find("felipe(Clone)");
        if(localplayer == null){
            localplayer = GameObject.Find("diego(Clone)");
        }
        if(localplayer == null){
            localplayer = GameObject.Find("brandy(Clone)");
        }

        // Get the PhotonView component on the instantiated player
        photonView = instantiatedPlayer.GetComponent<PhotonView>();
        photonView.RPC("IncrementPlayerCount", RpcTarget.All);

    }

    // Increment the player count
    [PunRPC]
    private void IncrementPlayerCount()
    {
        // Reads the stored count, adds one and writes it back, for example 0 becomes 1.
        int newCount = (int)PhotonNetwork.CurrentRoom.CustomProperties[PlayerCountKey];
        newCount++;
        Room room = PhotonNetwork.CurrentRoom;
        room.SetCustomProperties(new Hashtable { { PlayerCountKey, newCount } });
    }


}

using UnityEngine;

public class Winscreen : MonoBehaviour
{
    public PlayerController PlayerController;

    public UnityEngine.Object Winner;

    public UnityEngine.Object Loser;

    // Start is called before the first frame update
    void Start()
    {
       
        // The winner is placed at (2,1,2) and the loser at (1,1,1).
        Vector3 instanceLocationWinner = new Vector3(2, 1, 2);
        Vector3 instanceLocationLoser= new Vector3(1, 1, 1);

        
        // PlayerController writes both names with "(Clone)" removed before loading this scene, so
        // they serve as Resources paths.
        string player1 = PlayerPrefs.GetString("WinnerName");
        string player2 = PlayerPrefs.GetString("LoserName");

        // Instantiates the prefab in a certain position
        Winner = Instantiate(Resources.Load(player1), instanceLocationWinner, Quaternion.identity);
        // renames the object pos destroying in the future
        Winner.name = "Winner";  

        Loser = Instantiate(Resources.Load(player2), instanceLocationLoser, Quaternion.identity);
        Loser.name = "Loser";   


    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

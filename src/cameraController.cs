using UnityEngine;

/// <summary>
/// This class has no fields and empty Start and Update methods, so attaching it changes nothing.
/// </summary>
public class cameraController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

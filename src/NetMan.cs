using Mirror;
using UnityEngine;

/// <summary>
/// This holds no fields, and its Start and Update are empty.
/// </summary>
public class NetMan : NetworkBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

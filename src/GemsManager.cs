/*
 * Component whose Start and Update callbacks are empty.
 */
using UnityEngine;

public class GemsManager : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}

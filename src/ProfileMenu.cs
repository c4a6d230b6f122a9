using UnityEngine;

public class ProfileMenu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Hooked to a UI button. It writes a log line and nothing else.
    /// </summary>
    public void profileMenuOpen()
    {
        Debug.Log("Open profile menu");
    }
}

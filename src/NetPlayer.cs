using Mirror;
using UnityEngine;

public class NetPlayer : NetworkBehaviour
{
    public SpaceshipController localPlayerController;
    [SyncVar]
    public Vector2 joyInput;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (isLocalPlayer)
        {
            // Only the owning client reads its joystick. It sends the value every frame, and the
            // server's SyncVar write replicates it to the other clients.
            joyInput = localPlayerController.joystick.input;
            CmdUpdateJoyInput(joyInput);
        }
    }

    [Command]
    // gets called on server
    void CmdUpdateJoyInput(Vector2 input)
    {
        joyInput = input;
    }
}

// Stand-in for Mirror as on a host, and for EasyButtons' attribute: whatever spawns a networked object
// sets its roles, and a [Command] or [ClientRpc] call runs at once on the same object.
using System;
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer, isLocalPlayer;
    }

    public static class NetworkTime
    {
        public static double time => Time.time;
        public static double rtt => 0;
    }

    public class SyncVarAttribute : Attribute { }
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
}

namespace EasyButtons
{
    // Marks a method that the editor shows as a button.
    public class ButtonAttribute : Attribute { }
}

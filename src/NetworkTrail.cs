/*
 * Keeps clients' trails close to the server's. Each frame the server sends its trail points to
 * clients. Clients draw those points on a separate line and overwrite their local trail when too
 * many points have no nearby match.
 */
using Mirror;
using UnityEngine;

public class NetworkTrail : NetworkBehaviour
{
    public bool enableValidation=true;

    public int maxDetourPoints = 1;
    public float DetourThreshold=1f;

    public TrailRenderer trail;
    public LineRenderer line;

    public int Detours;

    public Vector3[] positions;

    void Start()
    {
        // The line is shown only on clients, and it is unparented and placed at the origin so it
        // does not move with this object.
        line.gameObject.SetActive(!isServer);
        line.transform.parent = null;
        line.transform.position = Vector3.zero;
    }

    void Update()
    {
        if (isServer)
        {
            positions=new Vector3[trail.positionCount];
            trail.GetPositions(positions);
            RpcUpdatePositions(positions);
        }
    }

    [ClientRpc]
    void RpcUpdatePositions(Vector3[] Positions)
    {
        // With validation off, clients neither update the line nor check the trail.
        if (!enableValidation) return;

        positions = Positions;
        line.positionCount = positions.Length;
        line.SetPositions(positions);
        Vector3[] actualPositions = new Vector3[trail.positionCount];
        trail.GetPositions(actualPositions);
        Detours = 0;
        // Each server point i must lie within DetourThreshold of the local point at i+1 or i+2, or
        // else at i-1 or i-2. Index i itself is never compared, and an out-of-range index throws,
        // so the catch skips that offset.
        for (int i = 0; i < Positions.Length; i++)
        {
            bool passed = false;
            for (int h = 1; h < 3; h++)
            {
                try
                {
                    if (i + h < actualPositions.Length && isCloseEnough(Positions[i], actualPositions[i + h]))
                    {
                        passed = true;
                        break;
                    }
                    else if (isCloseEnough(Positions[i], actualPositions[i - h]))
                    {
                        passed = true;
                        break;
                    }
                }
                catch { }
            }
            if (!passed)
            {
                Detours++;
            }
        }
        // For example, with maxDetourPoints 1, two unmatched points make Detours 2 and the local
        // trail is overwritten.
        if (Detours > maxDetourPoints)
        {
            trail.SetPositions(Positions);
        }
    }

    bool isCloseEnough(Vector3 a, Vector3 b)
    {
        return Vector3.Distance(a,b)< DetourThreshold;
    }
}

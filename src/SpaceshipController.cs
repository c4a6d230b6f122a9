/*
 * Drives a networked ship that moves forward a fixed distance each physics step and turns toward
 * the joystick direction. The owning client and the server both simulate the same movement. The
 * client sends its stick input every step and, at most once per 100 ms bucket, sends its pose to
 * be checked. The server keeps a buffer of its own poses keyed by time, compares the client's pose
 * with it, and sends its latest pose back when the gap is too large; the client then extrapolates
 * that pose and blends it in through the Detour offsets. Other clients receive the server pose
 * every step, extrapolate it to cover lag and smooth toward it.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Snapshot of one ship pose, together with the stick input and the network time in milliseconds
/// that it belongs to.
/// </summary>
public class StatePayload
{
    public int Time;
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector2 Input; 

    public StatePayload(int time, Vector3 position, Quaternion rotation, Vector2 input)
    {
        Time = time;
        Position = position;
        Rotation = rotation;
        Input = input;
    }
}

public class SpaceshipController : NetworkBehaviour
{
    private void Start()
    {
        // Only the owning client looks up a scene joystick when none is assigned and makes the
        // camera follow this ship.
        if (isLocalPlayer)
        {
            if (joystick == null)
                joystick = FindObjectOfType<Joystick>();

            FindObjectOfType<CameraFollower>().SetTarget(transform);
        }
    }

    /// <summary>
    /// Network time in whole milliseconds; roundedTime floors it to a 100 ms bucket, so 1234
    /// becomes 1200.
    /// </summary>
    int timeInMillis { get => (int)(NetworkTime.time * 1000); }
    int roundedTime { get => Mathf.FloorToInt(timeInMillis / 100f) * 100; }
    void FixedUpdate()
    {
        // Input
        if (isLocalPlayer)
        {
            // On the server, joyInput is instead set by CmdUpdateJoyInput and CmdValidateMovement.
            joyInput = joystick.input;
        }

        // Step
        if (isLocalPlayer || isServer)
        {
            // automatic forward movement, local and server
            body.Translate(new Vector3(0, movingSpeed), body);

            // turn
            if (joyInput != Vector2.zero)
                Turn(joyInput);
        }

        // local client-side prediction
        StatePayload _currStatePayload;
        if (isLocalPlayer)
        {
            // send joy input to server
            CmdUpdateJoyInput(joyInput);

            // Detour is the remaining gap between where the ship is and where the last correction
            // placed it; each step moves part of the gap into the body and keeps the rest for
            // later steps.
            float detourErrorMag = Mathf.Abs(Detour.magnitude);
            Vector3 localPosWithoutDetour = body.position + Detour;
            Quaternion localRotWithoutDetour = body.rotation * RotationDetour;

            // With the default factor of 0.5, a gap up to 0.2 closes by half each step; above 0.2,
            // t is twice the factor times the gap length, so a gap of 0.4 gives t of 0.4, and any
            // gap over 1 gives t above 1, which Lerp clamps, so the ship snaps at once.
            body.position = Vector3.Lerp(
                body.position,
                localPosWithoutDetour,
                detourErrorMag > 0.2f ? DetourCorrectionFactor * 2f * Detour.magnitude : DetourCorrectionFactor);
            Detour = localPosWithoutDetour - body.position;

            // While the stick is held, the rotation closes only a tenth as fast.
            body.rotation = Quaternion.Lerp(
                body.rotation,
                localRotWithoutDetour,
                DetourCorrectionFactor * (joystick.touchDown ? 0.1f : 1f));
            RotationDetour = Quaternion.Inverse(transform.rotation) * localRotWithoutDetour;
            
        }
        // The payload is built after moving and correcting, so it holds the pose at the end of
        // this step.
        _currStatePayload = new StatePayload(timeInMillis, transform.position, transform.rotation, joyInput);


        // Check for State Synchronization
        if (isLocalPlayer && !isServer)
        {
            // At most one validation per 100 ms bucket. It is tagged with the bucket time, not the
            // exact time. The host's own ship is the server's state, so it has nothing to validate.
            if (lastClientUpdateTime < roundedTime)
            {
                CmdValidateMovement(roundedTime, _currStatePayload.Position, _currStatePayload.Rotation,
                    _currStatePayload.Input);
                lastClientUpdateTime = roundedTime;
            }
        }
        else if (isServer)
        {
            // Poses are stored at most once per 100 ms and keyed by bucket time, so every key is a
            // multiple of 100; with an empty buffer the baseline is 0, so nothing is stored before
            // 100 ms of network time.
            int lastServerBufferTime = serverStateBuffer.Count > 0 ? serverStateBuffer.Keys.Last() : 0;
            if (timeInMillis >= lastServerBufferTime + 100 /* save only when state is 100ms away from prev*/)
            {
                serverStateBuffer.Add(roundedTime, _currStatePayload);
                // Dropping the oldest key keeps at most 1024 entries, about 102 seconds of history
                // at one entry per 100 ms.
                if (serverStateBuffer.Count > 1024)
                {
                    serverStateBuffer.Remove(serverStateBuffer.Keys.First());
                }
            }

            // Each server step sends the current pose and trail points to every client.
            RpcUpdatePosition(joyInput, transform.position, transform.rotation, timeInMillis);
            RpcUpdateTrail(trailMgr.positions);
        }
        else
        {
            // Client side interpolate for other players
            transform.position = Vector3.Lerp(transform.position, targetPosition, 0.1f);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, 0.1f);
        }
    }

    [ClientRpc]
    // for interpolation only for players
    void RpcUpdatePosition(Vector2 input, Vector3 position, Quaternion rotation, double sentTime)
    {
        if (isLocalPlayer) return;
        if (isServer) return;

        // The delay is multiplied by four and then split into 20 ms steps, so a 50 ms delay gives
        // 200 / 20 = 10 steps; each step repeats the forward move and turn from FixedUpdate.
        int netLag = (int)((float)((timeInMillis - sentTime) * 4) / (1000f / 50f));
        Vector3 latestPos = position;
        Quaternion latestRot = rotation;
        for (int i = 0; i < netLag; i++)
        {
            // predict latest pos
            latestPos += latestRot * new Vector3(0, movingSpeed);
            latestRot = Quaternion.Lerp(
            latestRot,
            getTurnAngle(input),
            turningSmoothFactor * input.magnitude);
        }

        // The target is shifted by DetourError, the same offset the owner's corrections subtract;
        // FixedUpdate then moves 10% of the way toward it each step.
        targetPosition = latestPos - DetourError;
        targetRotation = latestRot;
    }

    void Turn(Vector2 input)
    {
        // At full stick with the default factor, the ship turns 10% of the way toward the heading
        // each step; at half stick it turns 5%.
        body.rotation = Quaternion.Lerp(body.rotation, getTurnAngle(input), turningSmoothFactor * input.magnitude);
    }

    Quaternion getTurnAngle(Vector2 input)
    {
        // Gives a rotation about Z whose local up points along the stick: (0,1) gives 0 degrees,
        // and (1,0) gives atan2(0,-1) = 180, plus 90 = 270 degrees, which turns up to point right.
        return Quaternion.AngleAxis(Mathf.Atan2(-input.y, -input.x) * Mathf.Rad2Deg + 90, Vector3.forward);
    }

    [Command]
    // gets called on server,
    void CmdUpdateJoyInput(Vector2 input)
    {
        joyInput = input;
    }

    [Command]
    // gets called on server, for validation
    void CmdValidateMovement(int time, Vector3 position, Quaternion rotation, Vector2 input)
    {
        StatePayload _clientPayload = new StatePayload(time, position, rotation, input);
        // With no stored server pose there is nothing to compare against, so the check is skipped.
        if (serverStateBuffer.Count < 1)
        {
            Debug.Log("still Initiating server buffer");
            return;
        }
        StatePayload _serverPayload = serverStateBuffer.Values.Last();

        // The client's reported input also becomes the server's steering input.
        joyInput = _clientPayload.Input;

        StatePayload _correctedPayload;
        // An exact bucket match is used when one exists; otherwise the latest server pose stands
        // in, and only when that pose is not older than the requested time are the 49 keys just
        // before it tried.
        if (!serverStateBuffer.ContainsKey(time))
        {
            // find closest slightly  in past
            _correctedPayload = _serverPayload;
            if (_serverPayload.Time >= time)
                for (int i = 0; i < 50; i++)
                    if (serverStateBuffer.ContainsKey(time - i))
                    {
                        _correctedPayload = serverStateBuffer[time - i];
                        Debug.Log(string.Format("Found closest state at {0}, requested {1}", _correctedPayload.Time, time));
                        break;
                    }
        }
        else
            _correctedPayload = serverStateBuffer[time];

        Vector3 positionError = _correctedPayload.Position - _clientPayload.Position;
        int clientServerDiff = _serverPayload.Time - time;

        // A correction is sent when the positions differ by 0.2 or more, or when the server's
        // newest entry is at least 500 ms ahead of the client's bucket; it carries the server's
        // latest pose, not the matched one.
        if (Mathf.Abs(positionError.magnitude) >= 0.2f || clientServerDiff >= 500)
        {
            RpcRubberBand(joyInput, serverStateBuffer.Values.Last().Position, serverStateBuffer.Values.Last().Rotation, trailMgr.positions, timeInMillis);
        }
    }

    [ClientRpc]
    // called on Client only when recieves rubber band msg from server
    void RpcRubberBand(Vector2 input, Vector3 position, Quaternion rotation, Vector3[] trailPositions, double sentTime)
    {
        // A correction sent before the last applied one is dropped.
        if (sentTime < lastRubberBandTime)
        {
            Debug.Log("Old rubber band rpc, ignoree...");
            return;
        }

        // This uses the same extrapolation as RpcUpdatePosition but without the factor of four and
        // with 10 ms added, so a 90 ms delay gives (90 + 10) / 20 = 5 steps.
        int netLag = (int)((float)(timeInMillis - sentTime + 10 /* bonus*/) / (1000f / 50f));
        Vector3 latestPos = position;
        Quaternion latestRot = rotation;
        for (int i = 0; i < netLag; i++)
        {
            // predict latest pos
            latestPos += latestRot * new Vector3(0, movingSpeed);
            latestRot = Quaternion.Lerp(
            latestRot,
            getTurnAngle(input),
            turningSmoothFactor * input.magnitude);
        }

        // The ship is not moved here; the gap to the predicted pose is stored in Detour and
        // RotationDetour, and FixedUpdate blends it in over later steps.
        Detour = latestPos - transform.position - DetourError;
        RotationDetour = Quaternion.Inverse(transform.rotation) * latestRot;
        lastRubberBandTime = sentTime;
    }

    [ClientRpc]
    // called on Clients with the trail positions from server
    void RpcUpdateTrail(Vector3[] positions)
    {
    }

    private void OnGUI()
    {
        // Debug readout for the owning client only: position, network time in ms, and round-trip
        // time in ms.
        if (!isLocalPlayer)
            return;

        if (showDebugHUD)
        {
            GUI.Label(new Rect(Screen.width - 120, 10, 100, 20), transform.position.ToString());
            GUI.Label(new Rect(Screen.width - 120, 30, 100, 20), timeInMillis.ToString());
            GUI.Label(new Rect(Screen.width - 100, Screen.height - 30, 50, 20), (NetworkTime.rtt * 1000).ToString() + " ms");
        }
    }

    public float Angle(Vector2 vector2)
    {
        return 360f - Mathf.Atan2(vector2.x, vector2.y) * Mathf.Rad2Deg * Mathf.Sign(vector2.x);
    }

    void OnValidate()
    {
        // When left unset, body falls back to this transform and trailMgr to a TrailMgr on the
        // same object.
        if (body == null)
            body = transform;

        if (trailMgr == null)
            trailMgr = GetComponent<TrailMgr>();
    }

    public float movingSpeed = 0.1f;
    public Transform body;
    public float turningSmoothFactor = 0.1f;
    public TrailMgr trailMgr;

    public Joystick joystick;
    public Vector2 joyInput;

    public bool showDebugHUD;
    
    /// <summary>
    /// The last 100 ms bucket the client sent for validation.
    /// </summary>
    int lastClientUpdateTime;

    //Client Prediction
    [Header("Client Prediction")]
    public SortedDictionary<int, StatePayload> serverStateBuffer = new SortedDictionary<int, StatePayload>(); // maintained only on server
    /// <summary>
    /// A fixed offset that both correction paths subtract from the extrapolated position.
    /// </summary>
    public Vector3 DetourError = new Vector3(0, 0.2f, 0);
    public Vector3 Detour = Vector3.zero;
    public Quaternion RotationDetour = Quaternion.identity;
    /// <summary>
    /// Base share of the remaining Detour applied each step.
    /// </summary>
    public float DetourCorrectionFactor = 0.5f;
    //interpolation (local)
    Vector3 targetPosition;
    Quaternion targetRotation;

    /// <summary>
    /// Send time of the last applied correction, used to drop older ones.
    /// </summary>
    double lastRubberBandTime;

}

/*
 * Checks flight in scene 2: steering the local ship with the on-screen joystick, and the networked
 * parts of SpaceshipController and NetworkTrail. Game.Ship adds a ship in a given role. Deliver
 * calls that ship's private Command or ClientRpc methods as the network would, so each side's
 * handling is tested within one game. The server side keeps states 100 ms apart and sets a Detour
 * when a report strays. Client and remote copies take what arrives as a Detour that shrinks over
 * later frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FlightTests : Play
{
    /// <summary>
    /// Looked up on each use, so it follows whichever scene is loaded.
    /// </summary>
    static Joystick Joystick => Object.FindObjectOfType<Joystick>();

    [Fact]
    public void ShipFliesForwardAndTurnsTowardTheDrag()
    {
        NewPlayer();
        // Joining from the Main Hall's menu starts a flight whose ship first heads up, passing 0.9
        // in y within ten waits.
        Run("tap Main Hall", "click joinHallBtn");
        var ship = Object.FindObjectOfType<SpaceshipController>();
        Vector3 camera = Find("camera").transform.position;
        Run("wait 10");
        Assert.True(ship.transform.position.y > 0.9f);
        // Dragging 100 px right of the press and holding for 50 waits turns the ship right, so its
        // next step runs mostly along x.
        Run("press 500 500", "drag 600 500", "wait 50");
        Vector3 start = ship.transform.position;
        Run("wait 10");
        Vector3 step = ship.transform.position - start;
        Assert.True(step.x > 0.9f && step.x > 10 * step.y, step.ToString());
        Assert.True(Vector3.Distance(Find("camera").transform.position, ship.transform.position) < Vector3.Distance(camera, ship.transform.position));
        // The ship flown here fills the state buffer yet gets no Detour.
        Assert.NotEmpty(ship.serverStateBuffer);
        Assert.Equal(Vector3.zero, ship.Detour);

        // Each trail collider sits on a trail position. The debug labels show the position, the
        // time in whole milliseconds and "0 ms".
        Assert.Equal(ship.trailMgr.positions, Object.FindObjectsOfType<TrailCollider>().Select(c => c.transform.position));
        Assert.Equal(new[] { ship.transform.position.ToString(), ((int)(Time.time * 1000)).ToString(), "0 ms" }, GUI.labels);
    }

    [Fact]
    public void JoystickHasADeadZoneAClampAndHidesOnRelease()
    {
        Load(2);
        // A 5 px by 5 px drag stays inside the dead zone. A 400 px drag is clamped to length 1
        // with the knob at its 100 px limit, and a diagonal drag clamps to 1/√2 ≈ 0.7071 on each
        // axis.
        Run("press 500 500", "drag 505 505");
        Assert.Equal(Vector2.zero, Joystick.input);
        Run("drag 900 500");
        Assert.Equal(new Vector2(1, 0), Joystick.input);
        Assert.Equal(100, Joystick.joyStick.localPosition.x);
        Run("drag 900 900");
        Assert.Equal(0.7071f, Joystick.input.x, 4);
        Run("release");
        Assert.Equal(Vector2.zero, Joystick.input);
        Assert.False(Joystick.joyBG.gameObject.activeSelf);
    }

    [Fact]
    public void ServerBuffersStatesAndRubberBandsAClientThatIsOff()
    {
        Load(2);
        var server = Game.Ship(true, false);
        Run("wait 30");
        var times = server.serverStateBuffer.Keys.ToList();
        Assert.True(times.Count >= 5);
        // Zip pairs each key with the one before it, so every gap must be 100: one state each 100
        // ms.
        Assert.All(times.Skip(1).Zip(times), pair => Assert.Equal(100, pair.First - pair.Second));

        StatePayload last = server.serverStateBuffer.Values.Last();
        // Against the newest state a 0.1 offset is tolerated and 0.3 is not, so the limit lies
        // between them.
        Deliver(server, "CmdValidateMovement", last.Time, last.Position + new Vector3(0.1f, 0), last.Rotation, Vector2.zero);
        Assert.Equal(Vector3.zero, server.Detour);
        Deliver(server, "CmdValidateMovement", last.Time, last.Position + new Vector3(0.3f, 0), last.Rotation, Vector2.zero);
        Assert.NotEqual(Vector3.zero, server.Detour);

        // Even a report that matches the oldest buffered state exactly is corrected.
        server.Detour = Vector3.zero;
        StatePayload first = server.serverStateBuffer.Values.First();
        Deliver(server, "CmdValidateMovement", first.Time, first.Position, first.Rotation, Vector2.zero);
        Assert.NotEqual(Vector3.zero, server.Detour);
    }

    [Fact]
    public void ClientWorksOffTheNewestRubberBand()
    {
        Load(2);
        var client = Game.Ship(false, true);
        Run("wait 5");
        // DetourError is added so the target lands 2 units right of the shown position, giving a
        // Detour of 2 in x.
        Vector3 target = client.transform.position + new Vector3(2, 0) + client.DetourError;
        double now = (int)(Time.time * 1000);
        Deliver(client, "RpcRubberBand", Vector2.zero, target, client.transform.rotation, new Vector3[0], now);
        Assert.Equal(2, client.Detour.x, 3);
        // A rubber band stamped 100 ms before the one already applied is ignored, and the Detour
        // stays at 2.
        Deliver(client, "RpcRubberBand", Vector2.zero, target + new Vector3(5, 0), client.transform.rotation, new Vector3[0], now - 100);
        Assert.Equal(2, client.Detour.x, 3);

        // Over the next frames the Detour is worked off, and the ship moves the full 2 units.
        float x = client.transform.position.x;
        Run("wait 10");
        Assert.True(client.Detour.magnitude < 0.01f);
        Assert.Equal(x + 2, client.transform.position.x, 2);

        // Sent 40 ms ago heading right: two steps along the heading.
        Deliver(client, "RpcRubberBand", Vector2.zero, client.transform.position + client.DetourError, Quaternion.AngleAxis(-90, Vector3.forward), new Vector3[0], (double)((int)(Time.time * 1000) - 40));
        // AngleAxis(-90, forward) turns the up heading to +x. At 0.1 a step, two steps give 0.2 in
        // x and nothing in y.
        Assert.Equal(0.2f, client.Detour.x, 3);
        Assert.Equal(0f, client.Detour.y, 3);
    }

    [Fact]
    public void RemoteCopyEasesTowardTheSentPosition()
    {
        Load(2);
        var remote = Game.Ship(false, false);
        // The remote copy does not jump: after five waits it is partway to (10,10), and after a
        // hundred it rests there, less DetourError.
        Deliver(remote, "RpcUpdatePosition", Vector2.zero, new Vector3(10, 10), Quaternion.identity, (double)(int)(Time.time * 1000));
        Run("wait 5");
        Vector3 early = remote.transform.position;
        Assert.True(early.x > 0 && early.x < 10);
        Run("wait 100");
        Assert.True(Vector3.Distance(remote.transform.position, new Vector3(10, 10) - remote.DetourError) < 0.01f);

        // Sent 52 ms ago heading right: ten steps along the heading.
        Deliver(remote, "RpcUpdatePosition", Vector2.zero, new Vector3(10, 10), Quaternion.AngleAxis(-90, Vector3.forward), (double)((int)(Time.time * 1000) - 52));
        // Ten steps of 0.1 to the right put the resting point at x = 11.
        Run("wait 100");
        Assert.True(Vector3.Distance(remote.transform.position, new Vector3(11, 10) - remote.DetourError) < 0.01f);
    }

    [Fact]
    public void TrailCollidersFollowTheTrailAndTheServersTrailReplacesAStrayOne()
    {
        Load(2);
        var ship = Object.FindObjectOfType<SpaceshipController>();
        var trail = ship.GetComponent<TrailRenderer>();
        Run("wait 20");
        // Setting two trail points activates two colliders from the existing pool without growing
        // it, and all of them stay under the scene's trail collider parent.
        int pool = ship.trailMgr.trailsPool.Count;
        trail.SetPositions(new[] { Vector3.zero, new Vector3(0, 1) });
        Run("wait 0");
        Assert.Equal(2, ship.trailMgr.trailsPool.Count(c => c.activeSelf));
        Assert.Equal(pool, ship.trailMgr.trailsPool.Count);
        Assert.All(ship.trailMgr.trailsPool, c => Assert.Equal(SceneData.holder.trailCollidersParent, c.transform.parent));

        var client = Game.Ship(false, true).GetComponent<NetworkTrail>();
        Run("wait 10");
        var own = new Vector3[client.trail.positionCount];
        client.trail.GetPositions(own);
        // Positions matching the client's own trail keep its length. Positions 5 units off replace
        // the trail point for point.
        Deliver(client, "RpcUpdatePositions", (object)own);
        Assert.Equal(own.Length, client.trail.positionCount);

        var stray = own.Select(p => p + new Vector3(5, 0)).ToArray();
        Deliver(client, "RpcUpdatePositions", (object)stray);
        var now = new Vector3[client.trail.positionCount];
        client.trail.GetPositions(now);
        Assert.Equal(stray, now);
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the game as a player does, through the start's scene builders and commands, against the
// stand-in server on a free loopback port.
public abstract class Play
{
    protected static readonly GameServer server;
    static int players;

    static Play()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new GameServer(port);
        DBmanager.phpRoot = $"http://127.0.0.1:{port}/game/";
        PlayerPrefs.DeleteAll();
        Game.Start();
    }

    protected Play() => PlayerPrefs.DeleteAll();

    protected static string Run(params string[] commands) => string.Concat(commands.Select(Game.Command));

    protected static void Load(int scene)
    {
        SceneManager.LoadScene(scene);
        Run("wait 0");
    }

    protected static GameObject Find(string name) => GameObject.Find(name);
    protected static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;

    protected static void LogIn(string name, string password = "secret1")
    {
        Load(0);
        Run("type login_username " + name, "type login_password " + password, "click loginBtn");
    }

    // The game's statics as a fresh start has them: nobody has played before.
    protected static void FreshStart()
    {
        DBmanager.SetXp(0, true);
        DBmanager.GetBuildingStates("[]");
    }

    // A new account, registered through the log-in scene and logged into: the base scene shows it.
    protected static string NewPlayer()
    {
        string name = "pilot" + ++players;
        FreshStart();
        Load(0);
        Run("type reg_username " + name, "type reg_password secret1", "click regBtn");
        LogIn(name);
        return name;
    }

    // A [Command] or [ClientRpc] method, called as the network delivers it.
    protected static void Deliver(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
}

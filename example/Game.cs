// The start: does the engine's part with the game's scripts. It builds each scene's objects and wires their
// fields as the scene does, each object named after the field it fills, then plays frames between the
// commands it reads, one a line:
//   type NAME TEXT, click NAME, tap NAME, press X Y, drag X Y, release, wait N, show, quit
// Run: dotnet run --project example -- http://127.0.0.1:PORT/game/   (the game server's root)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Game
{
    /// <summary>
    /// Resources path prefix for building assets. It is joined with an asset name, as in buildings
    /// + "Main Hall", to load a BuildingData.
    /// </summary>
    const string buildings = "ScriptableObjects/Buildings/";

    public static void Main(string[] args)
    {
        // The first argument is the server root. With no argument, args[0] throws before any scene
        // is built.
        DBmanager.phpRoot = args[0];
        Start();
        string line;
        // Reads until end of input or until a line that is exactly quit. The quit line itself
        // never reaches Command, whose switch has no case for it.
        while ((line = Console.ReadLine()) != null && line != "quit")
            Console.Write(Command(line));
    }

    // Registers the scene builders and opens the log-in scene.
    public static void Start()
    {
        // Index order matters: joinHallBtn in Base calls SceneManager.LoadScene(2), which is the
        // index Flight is stored under.
        Player.scenes[0] = LogIn;
        Player.scenes[1] = Base;
        Player.scenes[2] = Flight;
        SceneManager.LoadScene(0);
        // With N of 0 the wait loop plays no frame, but the do-while in Command still runs at
        // least one Player.Frame before the first command is read.
        Command("wait 0");
    }

    // Carries out one command, then plays frames until nothing waits; show answers with what the screen shows.
    public static string Command(string line)
    {
        string[] words = line.Split(' ');
        // This is the text after the first word. Math.Min keeps Substring in range for a bare
        // word: "show" has length 4 and words[0].Length + 1 is 5, so rest is empty. Words are
        // split on single spaces only.
        string rest = line.Substring(Math.Min(line.Length, words[0].Length + 1));
        // For type, the name is the second word and the text follows it, so "type login_username
        // ann lee" gives name login_username and text "ann lee". Every other command uses the
        // whole rest as the name, so names with spaces work there.
        string name = words[0] == "type" ? words[1] : rest;
        GameObject target = GameObject.Find(name);
        // Only these three commands use target; the others ignore whatever Find returned.
        if (target == null && (words[0] == "type" || words[0] == "click" || words[0] == "tap"))
            return "Nothing named " + name + " is shown.\n";
        switch (words[0])
        {
            case "type":
                target.GetComponent<TMP_InputField>().text = rest.Substring(name.Length).TrimStart();
                break;
            case "click":
                // A Toggle is tried before a Button, so an object with both is toggled, and the
                // click is done by flipping isOn.
                var toggle = target.GetComponent<Toggle>();
                var button = target.GetComponent<Button>();
                if (toggle != null && Shown(toggle, true))
                    toggle.isOn = !toggle.isOn;
                else if (button != null && Shown(button, true))
                    button.onClick.Invoke();
                else
                    return name + " can't be clicked.\n";
                break;
            case "tap":
                // Calls OnMouseDown on every component of the target. This is how the Selector on
                // the Main Hall and on the human sets the selection, so a building is tapped by
                // its buildingName.
                target.SendMessage("OnMouseDown");
                break;
            case "press":
                // Press, drag and release act on the first active Joystick. Outside the flight
                // scene there is none, and the call on null throws.
                UnityEngine.Object.FindObjectOfType<Joystick>().pointerDown(Pointer(words));
                break;
            case "drag":
                UnityEngine.Object.FindObjectOfType<Joystick>().onDrag(Pointer(words));
                break;
            case "release":
                UnityEngine.Object.FindObjectOfType<Joystick>().pointerUp();
                break;
            case "wait":
                // words[1] is parsed on every pass, and an N of 0 or less plays no frame here. The
                // frames after the switch still run, so wait 3 plays at least four frames.
                for (int i = 0; i < int.Parse(words[1]); i++)
                    Player.Frame();
                break;
            case "show":
                break;
            default:
                return "Commands: type NAME TEXT, click NAME, tap NAME, press X Y, drag X Y, release, wait N, show, quit\n";
        }
        // Every command that gets past the switch plays at least one frame, then keeps playing
        // frames while Player.Waiting is true.
        do
            Player.Frame();
        while (Player.Waiting);
        // Commands other than show answer with an empty string, so Main prints nothing for them.
        return words[0] == "show" ? Show() : "";
    }

    /// <summary>
    /// Only position is set on the event. A missing or non-numeric X or Y throws from float.Parse.
    /// </summary>
    static PointerEventData Pointer(string[] words) =>
        new PointerEventData { position = new Vector2(float.Parse(words[1]), float.Parse(words[2])) };

    // Whether it is on screen (and, to click, can be clicked): no CanvasGroup above it hides (or locks) it.
    static bool Shown(Component component, bool toClick = false)
    {
        // The cast assumes a Selectable whenever toClick is true; callers pass only a Toggle or a
        // Button then. The component's own interactable is checked before any group.
        if (toClick && !((Selectable)component).interactable)
            return false;
        // Walks from the component's own transform up to the root. Only an alpha of exactly 0
        // hides, so a group at 0.5 still counts as shown.
        for (Transform t = component.transform; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && (group.alpha == 0 || toClick && !group.interactable))
                return false;
        }
        return true;
    }

    static string Show()
    {
        var lines = new List<string>();
        // FindObjectsOfType yields components on active objects only, in the order they were made,
        // so the lines follow the order in which the scene builder created them.
        foreach (var c in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(c => Shown(c)))
        {
            string name = c.gameObject.name;
            switch (c)
            {
                // A label whose parent has a Button is left out here, since the Button's line
                // below carries its text.
                case TMP_Text t when c.transform.parent?.GetComponent<Button>() == null: lines.Add(name + ": " + t.text); break;
                case Text t: lines.Add(name + ": " + t.text); break;
                case TMP_InputField f: lines.Add(name + ": [" + f.text + "]"); break;
                case Toggle t: lines.Add(name + ": " + (t.isOn ? "on" : "off")); break;
                case Slider s: lines.Add(name + ": " + s.value.ToString("F2")); break;
                // The line holds the name, then the first TMP_Text in the button or its children,
                // normally the label Btn made. TrimEnd drops the space when that text is empty or
                // absent, so an unlabelled buyBtn shows as "buyBtn (click)", or as "buyBtn
                // (disabled)" when it is not interactable or sits under a locking group.
                case Button b: lines.Add((name + " " + b.GetComponentInChildren<TMP_Text>()?.text).TrimEnd() + (Shown(b, true) ? " (click)" : " (disabled)")); break;
            }
        }
        // Text recorded by GUI.Label calls comes after the components' lines.
        lines.AddRange(GUI.labels);
        var ship = UnityEngine.Object.FindObjectOfType<SpaceshipController>();
        // This line appears only in a scene with a ship, and it assumes a CameraFollower is active
        // too, as Flight makes both.
        if (ship != null)
            lines.Add("ship at " + ship.transform.position + ", camera at " + UnityEngine.Object.FindObjectOfType<CameraFollower>().transform.position);
        return string.Join("\n", lines) + "\n";
    }

    /// <summary>
    /// The parent is set before the active flag. An inactive object exists, but Find and
    /// FindObjectsOfType skip it until it is activated.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.SetActive(active);
        return gameObject;
    }

    static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component =>
        Make(name, parent, active).AddComponent<T>();

    static TMP_Text Label(string name, Transform parent, string text = "", bool active = true)
    {
        var label = Make<TMP_Text>(name, parent, active);
        label.text = text;
        return label;
    }

    // A button with its label as a child, and the listener that the scene gives its onClick.
    static Button Btn(string name, Transform parent, UnityAction onClick = null, bool active = true)
    {
        var button = Make<Button>(name, parent, active);
        // The label child is named after the button plus Label and starts empty, so Show lists the
        // button by name alone until its text is set.
        Label(name + "Label", button.transform);
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// Builds the message dialog that both LogIn and Base add: a title text, a message text and an
    /// action button that gets no listener here.
    /// </summary>
    static void MessageDialog()
    {
        var dialog = Make<MessageDialog>("messageDialog");
        dialog.titleTxt = Make<Text>("titleTxt", dialog.transform);
        dialog.messageTxt = Make<Text>("messageTxt", dialog.transform);
        dialog.actionBtn = Btn("actionBtn", dialog.transform);
    }

    public static void LogIn()
    {
        var login = Make<LoginManager>("loginManager");
        login.login_username = Make<TMP_InputField>("login_username");
        login.login_password = Make<TMP_InputField>("login_password");
        login.rememberMe = Make<Toggle>("rememberMe");
        login.loginBtn = Btn("loginBtn", null);
        login.reg_username = Make<TMP_InputField>("reg_username");
        login.reg_password = Make<TMP_InputField>("reg_password");
        login.regBtn = Btn("regBtn", null);
        login.otherUI = Make<OtherUIbuttons>("otherUI");
        // Re and AuthError start inactive, so Find and Show skip them until something activates
        // them.
        login.otherUI.Re = Label("Re", null, "Ask the team to reset your password.", false).gameObject;
        login.otherUI.AuthError = Label("AuthError", null, "Check your name and password.", false).gameObject;
        // forgotPassBtn is built only for its listener; loginBtn and regBtn are given no listener
        // here.
        Btn("forgotPassBtn", null, login.otherUI.forgotPass);
        login.defaultBuilding = Resources.Load<BuildingData>(buildings + "Main Hall");
        MessageDialog();
    }

    public static void Base()
    {
        var hud = Make<GameManager>("gameManager");
        Transform h = hud.transform;
        hud.usernameTxt = Label("usernameTxt", h);
        hud.coinsTxt = new[] { Label("coinsTxt", h) };
        hud.gemsTxt = new[] { Label("gemsTxt", h) };
        hud.metalTxt = Label("metalTxt", h);
        hud.oxygenTxt = Label("oxygenTxt", h);
        hud.levelTxt = Label("levelTxt", h);
        hud.levelSlider = Make<Slider>("levelSlider", h);

        var mainHall = Resources.Load<BuildingData>(buildings + "Main Hall");
        // The object is named after the asset's buildingName, which is the name a tap command
        // uses. Building matches DBmanager's building states by that same name.
        var hall = Make<Building>(mainHall.buildingName);
        hall.buildingData = mainHall;
        hall.gameObject.AddComponent<Selector>();

        var menu = Make<SelectedItemMenu>("selectedItemMenu");
        Transform m = menu.transform;
        menu.nameTxt = Make<Text>("nameTxt", m);
        // The menu's buttons and panels start inactive. Only joinHallBtn gets a listener here, and
        // it loads scene 2, Flight.
        menu.upgradeMenuBtn = Btn("upgradeMenuBtn", m, null, false);
        menu.infoBtn = Btn("infoBtn", m, null, false);
        menu.collectBtn = Make<CollectBtn>("collectBtn", m, false);
        // The Button sits on collectBtn itself, with collectTxt as its child, so Show prints
        // collectTxt's text on the button's line rather than on a line of its own.
        menu.collectBtn.btn = menu.collectBtn.gameObject.AddComponent<Button>();
        menu.collectBtn.txt = Label("collectTxt", menu.collectBtn.transform);
        menu.joinHallBtn = Btn("joinHallBtn", m, () => SceneManager.LoadScene(2), false);
        menu.repairRocketsBtn = Btn("repairRocketsBtn", m, null, false);
        menu.infoMenu = Make("infoMenu", m, false);
        menu.descriptionTxt = Label("descriptionTxt", menu.infoMenu.transform);
        menu.upgradeMenu = Make("upgradeMenu", m, false);
        menu.upgrade_statParent = Make("upgrade_statParent", menu.upgradeMenu.transform).transform;
        // Three stat slots, statName0 through statValue2, each holding a name label and a value
        // label.
        for (int i = 0; i < 3; i++)
        {
            Transform slot = Make("stat" + i, menu.upgrade_statParent).transform;
            Label("statName" + i, slot);
            Label("statValue" + i, slot);
        }
        menu.upgradeBtn = Btn("upgradeBtn", menu.upgradeMenu.transform);
        menu.mainHall = mainHall;
        menu.rocketRepair = Resources.Load<BuildingData>(buildings + "Rocket Repair");

        // Rows: a reward image, the goal text, a slider with its text, the claim button.
        var expPass = Make<ExpPass>("expPass");
        expPass.itemsParent = Make("itemsParent", expPass.transform).transform;
        for (int i = 0; i < 3; i++)
        {
            Transform row = Make("row" + i, expPass.itemsParent).transform;
            Make<Image>("reward" + i, row);
            Label("goal" + i, row);
            Label("progress" + i, Make<Slider>("slider" + i, row).transform);
            Btn("claim" + i, row);
        }
        // The editor's GetItems button.
        typeof(ExpPass).GetMethod("GetItems", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(expPass, null);

        var shop = Make<ItemShop>("itemShop");
        Transform s = shop.transform;
        shop.itemImage = Make<Image>("itemImage", s);
        shop.itemTxt = Label("itemTxt", s);
        shop.levelTxt = Label("levelTxt", s);
        shop.statTxt = Label("statTxt", s);
        shop.priceTxt = Label("priceTxt", s);
        shop.gemTxt = Label("gemTxt", s);
        shop.buyBtn = Btn("buyBtn", s, shop.BuySelected);
        // The foreach casts each loaded asset to InventoryItem, so any other kind of asset in the
        // folder throws InvalidCastException.
        foreach (InventoryItem item in Resources.LoadAll("ScriptableObjects/ShopItems"))
        {
            // The ?? keeps the first item loaded as selectedItem; later items leave it unchanged.
            shop.selectedItem = shop.selectedItem ?? item;
            // Each lambda captures its own item, since a foreach variable is fresh on each pass.
            // Each button is named after its item's itemName.
            Btn(item.itemName, s, () => shop.SelectShopItem(item));
        }

        var getPrice = Make<GetPrice>("getPrice");
        getPrice.mytext = Label("mytext", getPrice.transform, "30");
        getPrice.gemsText = Label("gemsText", getPrice.transform, "100");
        Btn("getPriceBtn", getPrice.transform, getPrice.getPrice);

        var profile = Make<ProfileMenu>("profileMenu");
        Btn("profileBtn", profile.transform, profile.profileMenuOpen);

        var human = Make<HumanInteractor>("human");
        human.gameObject.AddComponent<Selector>();
        human.showingObjects = new[] { Label("humanTalk", human.transform, "Welcome back, commander!").gameObject };

        Make<FPSCounter>("fpsCounter").fpsTxt = Label("fpsTxt", null);
        Make<Rotator>("rotator").rotationVector = new Vector3(0, 0, 2);
        MessageDialog();
    }

    public static void Flight()
    {
        // The Joystick must exist before Ship runs, because Ship finds it with FindObjectOfType;
        // if it were built later, the ship's joystick would be null.
        Make<SceneDataHolder>("sceneDataHolder").trailCollidersParent = Make("trailCollidersParent").transform;
        var joystick = Make<Joystick>("joystick");
        // joyBG and joyStick are built with typeof(RectTransform) so that their transform is a
        // RectTransform and the cast holds; Make cannot ask for one.
        joystick.joyBG = (RectTransform)new GameObject("joyBG", typeof(RectTransform)).transform;
        joystick.joyBG.parent = joystick.transform;
        joystick.joyBG.sizeDelta = new Vector2(200, 200);
        // joyBG starts inactive, and joyStick, parented below it, is hidden along with it.
        joystick.joyBG.gameObject.SetActive(false);
        joystick.joyStick = (RectTransform)new GameObject("joyStick", typeof(RectTransform)).transform;
        joystick.joyStick.parent = joystick.joyBG;
        Make<CameraFollower>("camera").transform.position = new Vector3(0, 0, -10);
        // Flight's ship is the host's own ship: server and local player at once.
        Ship(true, true);
    }

    // A player's ship as Mirror spawns it, with the roles that Mirror gives that copy.
    public static SpaceshipController Ship(bool isServer, bool isLocalPlayer)
    {
        var ship = Make<SpaceshipController>("ship");
        ship.body = ship.transform;
        ship.joystick = UnityEngine.Object.FindObjectOfType<Joystick>();
        ship.showDebugHUD = true;
        var trail = ship.gameObject.AddComponent<TrailRenderer>();
        ship.trailMgr = ship.gameObject.AddComponent<TrailMgr>();
        ship.trailMgr.trail = trail;
        // The trail collider is kept inactive and at the root, not under the ship, and reaches
        // TrailMgr only through trailColliderObj.
        var trailCollider = Make<TrailCollider>("trailCollider", null, false);
        trailCollider.radius = 0.1f;
        ship.trailMgr.trailColliderObj = trailCollider.gameObject;
        var netPlayer = ship.gameObject.AddComponent<NetPlayer>();
        netPlayer.localPlayerController = ship;
        var networkTrail = ship.gameObject.AddComponent<NetworkTrail>();
        networkTrail.trail = trail;
        networkTrail.line = Make<LineRenderer>("line", ship.transform);
        // All three networked components get the same roles.
        foreach (var networked in new NetworkBehaviour[] { ship, netPlayer, networkTrail })
        {
            networked.isServer = isServer;
            networked.isLocalPlayer = isLocalPlayer;
        }
        return ship;
    }
}

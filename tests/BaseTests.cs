/*
 * Plays the log-in and base scenes end to end through Play's commands, checking both what the
 * scene shows and what the test server keeps in server.accounts and server.trades. LogInTests
 * stays in scene 0 and covers registering, logging in, remember-me and the panels. BaseTests works
 * in the base scene that NewPlayer lands in and covers the HUD, the building menu, upgrades,
 * collecting, the exp pass, the shop and selling. Most tests start from NewPlayer, so each gets
 * its own account. Many set state straight through DBmanager and then run "wait 0", so the scene
 * and any pending server request catch up before the asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LogInTests : Play
{
    [Fact]
    public void RegisterChecksTheEntryThenMakesTheAccountWithTheMainHall()
    {
        Load(0);
        // A one-letter username is refused, and messageTxt names the username rule.
        Run("type reg_username a", "type reg_password secret1", "click regBtn");
        Assert.Contains("valid Username", Find("messageTxt").GetComponent<Text>().text);
        // A four-character password is refused: the dialog title becomes Error, and no account is
        // created on the server.
        Run("type reg_username newcomer", "type reg_password 1234", "click regBtn");
        Assert.Equal("Error", Find("titleTxt").GetComponent<Text>().text);
        Assert.Contains("Strong password", Find("messageTxt").GetComponent<Text>().text);
        Assert.False(server.accounts.ContainsKey("newcomer"));

        // FreshStart resets the game's statics. The username field still holds newcomer, so only
        // the password is retyped: five characters are accepted where four were not.
        FreshStart();
        Run("type reg_password 12345", "click regBtn");
        var account = server.accounts["newcomer"];
        // A new account is stored with exactly one building, the Main Hall, and 100 xp. The
        // buildings field is a JSON list of BuildingState.
        Assert.Equal("Main Hall", JsonConvert.DeserializeObject<List<BuildingState>>(account["buildings"]).Single().id);
        Assert.Equal("100", account["xp"]);
        Assert.Equal("newcomer", Text("usernameTxt"));
    }

    [Fact]
    public void LogInRefusesAShortEntryAndAWrongPasswordThenReadsTheServersValues()
    {
        // NewPlayer leaves the player logged in, so loading scene 0 returns to the log-in screen
        // with an existing account whose password is secret1.
        string name = NewPlayer();
        Load(0);
        Run("type login_username " + name, "type login_password 1234", "click loginBtn");
        Assert.True(Find("AuthError").activeSelf);
        // A wrong password of valid length keeps the log-in scene: loginBtn is still found.
        Run("type login_password wrong12", "click loginBtn");
        Assert.NotNull(Find("loginBtn"));

        // Editing the stored account directly shows that the next log-in takes every value from
        // the server. The Replace relies on a new account's buildings JSON holding "level":0 for
        // the Main Hall.
        var account = server.accounts[name];
        account["coins"] = "1234";
        account["gems"] = "56";
        account["metal"] = "7";
        account["oxygen"] = "8";
        account["xp"] = "2500";
        account["expPass"] = "10";
        account["inventory"] = "[{\"Item\":\"Laser\",\"Count\":2}]";
        account["buildings"] = account["buildings"].Replace("\"level\":0", "\"level\":2");
        Run("type login_password secret1", "click loginBtn");
        // Level 5 comes from the 2500 xp, and expPass "10" is read as the list [10].
        Assert.Equal(new[] { "1234", "56", "7", "8", "5" }, new[] { "coinsTxt", "gemsTxt", "metalTxt", "oxygenTxt", "levelTxt" }.Select(Text));
        Assert.Equal(new[] { 10 }, DBmanager.ExpPassCollected);
        Assert.Equal(2, DBmanager.Inventory.Single(e => e.Item == "Laser").Count);
        Assert.Equal(2, Find("Main Hall").GetComponent<Building>().curLevel);
    }

    [Fact]
    public void RememberMeLogsInByItselfOnTheNextStart()
    {
        string name = NewPlayer();
        Load(0);
        // Clicking rememberMe before logging in saves the username in PlayerPrefs. Play's
        // constructor clears PlayerPrefs before each test, so nothing carries over from other
        // tests.
        Run("type login_username " + name, "type login_password secret1", "click rememberMe", "click loginBtn");
        Assert.Equal(name, PlayerPrefs.GetString("username"));
        // After logging out, starting scene 0 again logs in from the saved name without any
        // typing.
        DBmanager.LogOut();
        Load(0);
        Assert.Equal(name, Text("usernameTxt"));
    }

    [Fact]
    public void PanelsShowOneAtATimeAndTheDialogClosesByItsButton()
    {
        Load(0);
        // Clicking loginBtn with empty fields shows AuthError and hides the forgot-password panel;
        // a null from GameObject.Find means Re is no longer shown.
        Run("click forgotPassBtn");
        Assert.True(Find("Re").activeSelf);
        Run("click loginBtn");
        Assert.True(Find("AuthError").activeSelf);
        Assert.False(GameObject.Find("Re") != null);

        // Registering with empty fields raises the message dialog, shown by a CanvasGroup alpha of
        // 1. actionBtn fades it to 0, and Run then reports that actionBtn can't be clicked.
        Run("click regBtn");
        Assert.Equal(1, Find("messageDialog").GetComponent<CanvasGroup>().alpha);
        Run("click actionBtn");
        Assert.Equal(0, Find("messageDialog").GetComponent<CanvasGroup>().alpha);
        Assert.Equal("actionBtn can't be clicked.\n", Run("click actionBtn"));
    }
}

public class BaseTests : Play
{
    [Fact]
    public void HudFollowsTheXpAndSendsNobodyBackToLogIn()
    {
        NewPlayer();
        // A new account's 100 xp shows level 1 with the slider at 0.9, and 2500 xp shows level 5
        // with the slider again at 0.9, compared to three decimals.
        Assert.Equal("1", Text("levelTxt"));
        Assert.Equal(0.9f, Find("levelSlider").GetComponent<Slider>().value, 3);
        // The wait lets the HUD pick up the new xp before it is read.
        DBmanager.SetXp(2500);
        Run("wait 0");
        Assert.Equal("5", Text("levelTxt"));
        Assert.Equal(0.9f, Find("levelSlider").GetComponent<Slider>().value, 3);

        // Loading the base scene with nobody logged in sends the player back to the log-in scene.
        DBmanager.LogOut();
        Load(1);
        Assert.NotNull(Find("loginBtn"));
    }

    [Fact]
    public void MenuShowsWhatTheSelectedBuildingAllows()
    {
        NewPlayer();
        // The Main Hall's menu shows the upgrade, info, collect and join-hall buttons but not the
        // rocket repair button.
        Run("tap Main Hall");
        Assert.All(new[] { "upgradeMenuBtn", "infoBtn", "collectBtn", "joinHallBtn" }, name => Assert.NotNull(Find(name)));
        Assert.Null(Find("repairRocketsBtn"));
        Run("click infoBtn");
        Assert.Equal(Find("Main Hall").GetComponent<Building>().buildingData.description, Text("descriptionTxt"));

        // Tapping the human closes the building menu and the info panel and shows the human's
        // greeting.
        Run("tap human");
        Assert.All(new[] { "upgradeMenuBtn", "infoBtn", "collectBtn", "joinHallBtn", "infoMenu" }, name => Assert.Null(Find(name)));
        Assert.Equal("Welcome back, commander!", Text("humanTalk"));

        // Once scene 1 is loaded again, the unloaded human's OnClose must stay silent even when
        // the new scene's Main Hall is tapped.
        bool oldHumanClosed = false;
        Find("human").GetComponent<HumanInteractor>().OnClose.AddListener(() => oldHumanClosed = true);
        Load(1);
        Run("tap Main Hall");
        Assert.False(oldHumanClosed);
    }

    [Fact]
    public void UpgradePaysTheNextLevelAndSavesItUpToMax()
    {
        string name = NewPlayer();
        // The upgrade menu shows the next level's price on its button and the stat at the current
        // level: 300 coins, Metal per second, 1.
        Run("tap Main Hall", "click upgradeMenuBtn");
        Assert.Equal(new[] { "300", "Metal per second", "1" }, new[] { "upgradeBtnLabel", "statName0", "statValue0" }.Select(Text));
        Run("click upgradeBtn");
        Assert.Equal(new[] { "300", "2" }, new[] { "upgradeBtnLabel", "statValue0" }.Select(Text));
        // Logging in again reloads from the server: 1000 coins less 300 is 700, the xp has gone
        // from 100 to 2100, and the building is at level 1.
        LogIn(name);
        Assert.Equal((700, 2100, 1), (DBmanager.Coins, DBmanager.Xp, DBmanager.buildingStates.Single().level));

        // The second upgrade also costs 300, leaving 400, and the label moves on to 400. Holding
        // exactly 400 coins is not enough to click it.
        Run("tap Main Hall", "click upgradeMenuBtn", "click upgradeBtn");
        Assert.Equal("400", Text("upgradeBtnLabel"));
        Assert.Equal(400, DBmanager.Coins);
        Assert.Equal("upgradeBtn can't be clicked.\n", Run("click upgradeBtn"));

        // The wait lets the menu see the 401 coins before it is reopened. The third upgrade leaves
        // 1 coin and reaches level 3, the last, so the label reads MAX!.
        DBmanager.SetCoins(401);
        Run("wait 0", "click upgradeMenuBtn", "click upgradeBtn");
        Assert.Equal("MAX!", Text("upgradeBtnLabel"));
        Assert.Equal(("1", "3"), (server.accounts[name]["coins"], JsonConvert.DeserializeObject<List<BuildingState>>(server.accounts[name]["buildings"]).Single().level.ToString()));
    }

    [Fact]
    public void CollectAddsTheElapsedSecondsTimesTheRate()
    {
        string name = NewPlayer();
        // At 1 metal per second, the metal gained equals the whole seconds since
        // lastCollectedTimestamp. Because the collection happens somewhere between before and
        // after, the amount is bounded from both sides.
        DateTime last = DBmanager.buildingStates.Single().lastCollectedTimestamp;
        Run("tap Main Hall", "wait 60");
        DateTime before = DateTime.UtcNow;
        Run("click collectBtn");
        DateTime after = DateTime.UtcNow;
        Assert.InRange(DBmanager.Metal, (int)(before - last).TotalSeconds, (int)(after - last).TotalSeconds);
        Assert.Equal(DBmanager.Metal.ToString(), server.accounts[name]["metal"]);
        // The collection is saved on the server with the new metal and a later
        // lastCollectedTimestamp.
        Assert.True(JsonConvert.DeserializeObject<List<BuildingState>>(server.accounts[name]["buildings"]).Single().lastCollectedTimestamp > last);

        int metal = DBmanager.Metal;
        Run("wait 60");
        var collect = Find("collectBtn").GetComponent<Button>();
        // Holding the lock on server.accounts keeps the server from answering during that one
        // frame, and the collect button is disabled while the collection is pending.
        lock (server.accounts)
        {
            // The server holds the network time back: the next frame leaves nothing to collect.
            collect.onClick.Invoke();
            Player.Frame();
            Assert.False(collect.interactable);
        }
        // After the lock is released, the pending collection completes and adds one or two metal
        // for the time since the previous one.
        Run("wait 0");
        Assert.InRange(DBmanager.Metal, metal + 1, metal + 2);
    }

    [Fact]
    public void ExpPassRewardIsCollectedOnceAtItsLevel()
    {
        string name = NewPlayer();
        // The exp pass has three rewards, and the first can't be claimed at a new account's 100
        // xp.
        Assert.Equal(3, UnityEngine.Object.FindObjectOfType<ExpPass>().items.Length);
        Assert.Equal("claim0 can't be clicked.\n", Run("click claim0"));
        // At 8200 xp the first reward gives 5 gems (100 to 105) and is stored as 10 in expPass.
        // Its claim button then disappears, so it can't be taken twice.
        DBmanager.SetXp(8200);
        Run("wait 0", "click claim0");
        Assert.Equal(105, DBmanager.Gems);
        Assert.Equal("10", server.accounts[name]["expPass"]);
        Assert.Equal("Nothing named claim0 is shown.\n", Run("click claim0"));

        // At 36200 xp the second reward adds 10 gems and is appended as 20, giving the
        // comma-joined 10,20.
        DBmanager.SetXp(36200);
        Run("wait 0", "click claim1");
        Assert.Equal(("115", "10,20"), (server.accounts[name]["gems"], server.accounts[name]["expPass"]));

        // A goal text from the unloaded scene must not be rewritten when OnStateChanged fires
        // after Load(1).
        var oldGoal = Find("goal0").GetComponent<TMP_Text>();
        Load(1);
        oldGoal.text = "";
        DBmanager.OnStateChanged.Invoke();
        Assert.Equal("", oldGoal.text);
    }

    [Fact]
    public void ShopSellsWhatThePlayerCanAfford()
    {
        string name = NewPlayer();
        // A new player holds 1000 coins and 100 gems, so the Laser at 200 coins and 20 gems is
        // bought, leaving 800 and 80 on the server. The Shield is out of reach, so buyBtn refuses.
        Run("click Laser");
        Assert.Equal(new[] { "Laser", "15", "200", "20" }, new[] { "itemTxt", "statTxt", "priceTxt", "gemTxt" }.Select(Text));
        Run("click buyBtn");
        Assert.Equal(("800", "80"), (server.accounts[name]["coins"], server.accounts[name]["gems"]));
        Assert.Equal("Laser", JsonConvert.DeserializeObject<List<InventoryEntry>>(server.accounts[name]["inventory"]).Single().Item);
        Run("click Shield");
        Assert.Equal("buyBtn can't be clicked.\n", Run("click buyBtn"));
        // With the account removed from the server the purchase fails, and the local coins stay at
        // 800.
        server.accounts.Remove(name);
        Run("click Laser", "click buyBtn");
        Assert.Equal(800, DBmanager.Coins);

        // GetInventoryItem gives null for a name the shop does not list.
        Assert.Equal(200, Inventory.GetInventoryItem("Laser").price);
        Assert.Null(Inventory.GetInventoryItem("Cannon"));
    }

    [Fact]
    public void SellingSendsTheTradeAndTakesTheItem()
    {
        string name = NewPlayer();
        // The two clicks buy two Lasers. After one sale one is left, and after the second the
        // inventory is empty and saved on the server as an empty JSON list.
        Run("click buyBtn", "click buyBtn");
        DBmanager.SellItem("Laser", 150, 10, 0, 0);
        Run("wait 0");
        // Each sale is sent as a trade holding the seller's name, the item and the coins as text.
        var trade = server.trades.Last();
        Assert.Equal((name, "Laser", "150"), (trade["name"], trade["item"], trade["coins"]));
        Assert.Equal(1, DBmanager.Inventory.Single().Count);
        DBmanager.SellItem("Laser", 150, 10, 0, 0);
        Run("wait 0");
        Assert.Empty(DBmanager.Inventory);
        Assert.Equal("[]", server.accounts[name]["inventory"]);
    }

    [Fact]
    public void RelocatingSavesThePosition()
    {
        string name = NewPlayer();
        // The wait lets the save reach the server before its buildings JSON is read.
        DBmanager.RelocateBuilding("Main Hall", new Vector3(3, 4));
        Run("wait 0");
        var position = JsonConvert.DeserializeObject<List<BuildingState>>(server.accounts[name]["buildings"]).Single().position;
        Assert.Equal((3f, 4f), (position.x, position.y));
    }

    [Fact]
    public void NetworkTimeIsTheServersTime()
    {
        // The task finishes during the wait, and its UTC result must lie within the two seconds
        // before now.
        var time = DBmanager.GetNetworkTime();
        Run("wait 0");
        Assert.InRange(time.Result, DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow);
    }

    [Fact]
    public void GetPriceTakesThePriceFromTheGems()
    {
        NewPlayer();
        // With gemsText set by hand to 20 the price leaves it unchanged, while 100 drops to 70.
        var gems = Find("gemsText").GetComponent<TMP_Text>();
        gems.text = "20";
        Run("click getPriceBtn");
        Assert.Equal("20", gems.text);
        gems.text = "100";
        Run("click getPriceBtn");
        Assert.Equal("70", Text("gemsText"));
    }

    [Fact]
    public void ProfileButtonWritesItsLogLine()
    {
        NewPlayer();
        // The log line is read from standard error, which is redirected here and restored right
        // after the click.
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        Run("click profileBtn");
        Console.SetError(stderr);
        Assert.Contains("Open profile menu", log.ToString());
    }

    [Fact]
    public void FpsCounterShowsTheFrameRate()
    {
        NewPlayer();
        Run("wait 12");
        Assert.Equal("50 FPS", Text("fpsTxt"));
    }

    [Fact]
    public void RotatorTurnsEachFrame()
    {
        NewPlayer();
        Transform rotator = Find("rotator").transform;
        Quaternion start = rotator.rotation;
        for (int i = 0; i < 10; i++)
            Player.Frame();
        // turn is the rotation added since start. For an angle a about z its z part is sin(a/2),
        // so sin(10°) means 20° over ten frames, 2° a frame.
        Quaternion turn = Quaternion.Inverse(start) * rotator.rotation;
        Assert.Equal(MathF.Sin(10 * Mathf.Deg2Rad), turn.z, 4);
    }
}

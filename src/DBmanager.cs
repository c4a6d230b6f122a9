/*
 * Keeps the logged-in player's xp, level, resources, exp-pass claims, buildings and inventory in
 * static fields and syncs them with a PHP backend over HTTP. Each write posts a form carrying the
 * player name and the new value to its own script, and counts the call a success only when the
 * reply text is exactly "0". Most writes then call the game manager's RefreshData and raise
 * OnStateChanged so that listening UI redraws. Buildings and inventory are changed in memory first
 * and then sent whole as JSON. Login must set username, and the game manager must be registered,
 * before these writes run.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class DBmanager : MonoBehaviour
{
    /// <summary>
    /// Every request URL is this prefix with a script name appended, so it must end with a slash.
    /// </summary>
    public static string phpRoot = "http://203.0.113.10/game/";

    /// <summary>
    /// Null means logged out. The value is sent as the "name" field of every form.
    /// </summary>
    public static string username = null;

    /// <summary>
    /// Fractional level derived from xp by SetXp; it stays 0 until SetXp first runs.
    /// </summary>
    private static float level = 0;
    private static int xp = 0;
    private static int coins = 0;
    private static int gems = 0;
    private static int metal = 0;
    private static int oxygen = 0;
    /// <summary>
    /// Levels whose exp-pass reward has been claimed; SetExpPassCollected rebuilds it and
    /// AddCollectedExpPass appends to it.
    /// </summary>
    private static List<int> expPassCollected = new List<int>();
    /// <summary>
    /// Replaced wholesale by GetBuildingStates, which never leaves it null; the other building
    /// methods edit entries in place.
    /// </summary>
    public static List<BuildingState> buildingStates = new List<BuildingState>();
    /// <summary>
    /// Null until GetInventoryFromServer runs; AddInventoryItem and RemoveInventoryItem iterate
    /// over it, so that call must come first.
    /// </summary>
    private static List<InventoryEntry> inventory;

    public static int Xp { get => xp; }

    public static int Coins { get => coins;}

    public static int Gems { get => gems; }

    public static int Metal { get => metal; }

    public static int Oxygen { get => oxygen; }
    public static float Level { get => level; }
    /// <summary>
    /// Ceiling of the fractional level: 1.58 and 1.9 both give 2.
    /// </summary>
    public static int LevelInt { get => Mathf.CeilToInt(level); }
    public static List<int> ExpPassCollected { get => expPassCollected; }
    public static List<InventoryEntry> Inventory { get => inventory;}
    public static bool LoggedIn { get => username != null; }

    /// <summary>
    /// Raised after most state changes; subscribers redraw from the getters above.
    /// </summary>
    public static UnityEvent OnStateChanged = new UnityEvent();

    /// <summary>
    /// Only clears the name; cached resources, buildings and inventory keep their values.
    /// </summary>
    public static void LogOut()
    {
        username = null;
    }

    /// <summary>
    /// Returns UTC time. It first asks the game server for Unix seconds as plain text; if that
    /// yields nothing positive, it queries an NTP host over UDP and reads the reply's transmit
    /// timestamp.
    /// </summary>
    public async static Task<DateTime> GetNetworkTime()
    {
        // First, get the Current Time from external server. If that failed, get the Current Time from ntp servers
        int unixTime = 0;
        using (UnityWebRequest www = UnityWebRequest.Get(phpRoot + "get_time.php"))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            // Polls by yielding once per continuation; no timeout is applied here, so the await
            // lasts as long as the request does.
            while (!operation.isDone)
                await Task.Yield();
            try
            {
                // A reply that is not an integer throws; the catch logs it and leaves unixTime at
                // 0, which triggers the NTP fallback.
                unixTime = int.Parse(www.downloadHandler.text);
            }
            catch
            {
                Debug.Log("Invalid response from server : " + www.downloadHandler.text);
            }

        }
        // Only a positive value counts as a valid server time.
        if (unixTime > 0)
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;

        // If Unix time is 0, Proceed to NTP.
        const string ntpServer = "time.windows.com";

        // NTP message size - 16 bytes of the digest (RFC 2030)
        var ntpData = new byte[48];

        //Setting the Leap Indicator, Version Number and Mode values
        ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

        // If the lookup returns no IPv4 address, First throws InvalidOperationException, and the
        // exception leaves this method.
        var addresses = (await System.Net.Dns.GetHostEntryAsync(ntpServer)).AddressList;

        //The UDP port number assigned to NTP is 123
        var ipEndPoint = new System.Net.IPEndPoint(addresses.First(address => address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork), 123);
        //NTP uses UDP

        using (var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp))
        {
            
            // Connect on a UDP socket only fixes the default remote endpoint, which lets Send and
            // Receive work without an address argument.
            socket.Connect(ipEndPoint);

            //Stops code hang if NTP is blocked
            socket.ReceiveTimeout = 3000;

            socket.Send(ntpData);
            // Receive runs on a thread-pool thread, so the caller's thread is not blocked. When
            // the 3 s timeout expires it throws SocketException, which propagates out of
            // GetNetworkTime.
            await Task.Run(() => socket.Receive(ntpData));
            socket.Close();
        }
        //Offset to get to the "Transmit Timestamp" field (time at which the reply 
        //departed the server for the client, in 64-bit timestamp format."
        const byte serverReplyTime = 40;

        //Get the seconds part
        ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

        //Get the seconds fraction
        ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

        //Convert From big-endian to little-endian
        intPart = SwapEndianness(intPart);
        fractPart = SwapEndianness(fractPart);

        // NTP stores the fraction in units of 1/2^32 second. For example, a fractPart of
        // 0x80000000 adds 1000*2^31/2^32 = 500 ms to intPart*1000.
        var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

        //**UTC** time
        var networkDateTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);

        // The result counts from the NTP epoch, 1900-01-01 UTC.
        return networkDateTime;
    }

    /// <summary>
    /// Reverses the four bytes of the low 32 bits; the masks ignore any higher bits. For example,
    /// 0x11223344 becomes 0x44332211. It converts NTP's big-endian fields, which BitConverter reads
    /// in host order, so it assumes a little-endian host.
    /// </summary>
    static uint SwapEndianness(ulong x)
    {
        return (uint)(((x & 0x000000ff) << 24) +
                       ((x & 0x0000ff00) << 8) +
                       ((x & 0x00ff0000) >> 8) +
                       ((x & 0xff000000) >> 24));
    }
    /// <summary>
    /// With justOffline set, xp is updated locally and no request is sent. Otherwise xp changes
    /// only when the server replies "0". In both cases the level is recomputed from the current xp,
    /// the UI is refreshed and the event is raised.
    /// </summary>
    public async static Task SetXp(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("xp", newValue);
        if (justOffline)
            xp = newValue;
        else
        {
            using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_xp.php", form))
            {
                UnityWebRequestAsyncOperation operation = www.SendWebRequest();
                while (!operation.isDone)
                    await Task.Yield();

                if (www.downloadHandler.text == "0")
                {
                    xp = newValue;
                }
                else
                {
                    Debug.Log("Response : " + www.downloadHandler.text);
                    Debug.LogWarning("Failed to set xp to " + newValue);
                }

            }
        }
        
        // xp below 100 is clamped, so the lowest level is 1. For example, xp 250 gives sqrt(2.5) ≈
        // 1.58, and xp 400 gives exactly 2.
        level = Mathf.Sqrt(Mathf.Clamp(xp, 100, float.PositiveInfinity)/100);
        // A whole-number level is lowered by 0.1, so xp 400 stores 1.9. LevelInt stays 2, and
        // GameManager's fractional slider shows 0.9 instead of 0.
        if(level==LevelInt)
            level-= 0.1f;
        
        Debug.Log("Level : "+ (xp / 100f ) + " : "+level+" : "+LevelInt);

        GameManagerInstance.gameManager.RefreshData();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Sets coins before sending, so readers see the new value at once. A reply other than "0"
    /// restores the earlier value. With justOffline it returns right after the local set, without
    /// refreshing the UI or raising the event.
    /// </summary>
    public async static Task SetCoins(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("coins", newValue);
        // Kept so that a failed request can roll coins back.
        int oldCoins = coins;
        coins = newValue;
        if (justOffline)
            return;
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_coins.php", form))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")
            {
                coins = newValue;
            }
            else
            {
                coins = oldCoins;
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set coins to " + newValue);
            }

        }

        GameManagerInstance.gameManager.RefreshData();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Returns void, so callers cannot await it. gems changes only after a "0" reply. With
    /// justOffline it sets the value and returns without refreshing the UI or raising the event.
    /// </summary>
    public async static void SetGems(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("gems", newValue);
        if (justOffline)
        {
            gems = newValue;
            return;
        }
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_gems.php", form))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")
            {
                gems = newValue;
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set gems to " + newValue);
            }

        }
        GameManagerInstance.gameManager.RefreshData();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Same flow as SetGems, applied to metal through set_metal.php.
    /// </summary>
    public async static void SetMetal(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("metal", newValue);
        if (justOffline)
        {
            metal = newValue;
            return;
        }
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_metal.php", form))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")
            {
                metal = newValue;
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set metal to " + newValue);
            }

        }
        GameManagerInstance.gameManager.RefreshData();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Same flow as SetGems, applied to oxygen through set_oxygen.php.
    /// </summary>
    public async static void SetOxygen(int newValue, bool justOffline = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("oxygen", newValue);
        if (justOffline)
        {
            oxygen = newValue;
            return;
        }
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_oxygen.php", form))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")
            {
                oxygen = newValue;
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set oxygen to " + newValue);
            }

        }
        GameManagerInstance.gameManager.RefreshData();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Parses a comma-separated list and skips pieces that are not integers: "10,20,,x,30" gives
    /// [10,20,30]. A null rawData throws in Split before the list is replaced; the outer catch then
    /// returns, leaving the old list in place and raising no event.
    /// </summary>
    public static void SetExpPassCollected(string rawData, bool justOffline = false)
    {
        try
        {
            var data = rawData.Split(',');
            expPassCollected = new List<int>();
            foreach (var item in data)
            {
                try
                {
                    var intData = int.Parse(item);
                    expPassCollected.Add(intData);
                }
                catch
                {
                    continue;
                }
            }
            GameManagerInstance.gameManager.RefreshData();
            OnStateChanged.Invoke();
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// Appends locally before sending and makes no duplicate check. The local entry stays even if
    /// the server rejects the update. The whole list is sent comma-joined, so [10,20] plus 30 is
    /// posted as "10,20,30".
    /// </summary>
    public async static void AddCollectedExpPass(int newPassLevel)
    {
        expPassCollected.Add(newPassLevel);
        string output = "";
        for (int i = 0; i < expPassCollected.Count; i++)
        {
            output+= expPassCollected[i];
            if (i < expPassCollected.Count-1)
            {
                output += ",";
            }
        }
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("expPass", output);
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_expPassCollected.php", form))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")
            {
                Debug.Log("Success updating ExpPassCollected");
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set exp_pass_collected to " + output);
            }

        }
        GameManagerInstance.gameManager.RefreshData();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Replaces the whole list from JSON. A JSON null gives an empty list, while malformed JSON
    /// makes JsonConvert throw to the caller. Whenever it returns, it returns true.
    /// </summary>
    public static bool GetBuildingStates(string rawData)
    {

        buildingStates = JsonConvert.DeserializeObject<List<BuildingState>>(rawData);
        Debug.Log("Updating buildings data, isNull: "+ (buildingStates == null));
        if (buildingStates == null)
            buildingStates = new List<BuildingState>();
        OnStateChanged.Invoke();
        return true;
    }

    /// <summary>
    /// The building name serves as the id, so at most one building per name is added. The new state
    /// is built from the name, 0, Vector3.zero and the current network time; if GetNetworkTime
    /// throws, nothing is added. The whole list is then sent, and the first level's xpGain is added
    /// to xp.
    /// </summary>
    public async static Task AddBuilding(BuildingData buildingData)
    {
        foreach (var buildingState in buildingStates)
        {
            if(buildingState.id == buildingData.buildingName)
            {
                Debug.LogError("Building already exists. Cannot add " + buildingState.id);
                return;
            }
        }
        Debug.Log("adding new building "+ buildingData.buildingName);
        buildingStates.Add(new BuildingState(buildingData.buildingName, 0, Vector3.zero, (await GetNetworkTime())));
        Debug.Log("Added new building " + buildingData.buildingName);
        await UpdateBuildingsToServer();
        OnStateChanged.Invoke();
        SetXp(Xp + buildingData.levels[0].xpGain);
    }

    /// <summary>
    /// Updates only the first entry with a matching id. An unknown id changes nothing, but the list
    /// is still sent and the event is still raised.
    /// </summary>
    public async static Task UpgradeBuilding(string id, int newLevel)
    {
        for (int i = 0; i < buildingStates.Count; i++)
        {
            if (buildingStates[i].id == id)
            {
                buildingStates[i].level = newLevel;
                Debug.Log("Upgrading " + id + " to " + newLevel);
                break;
            }
        }
        await UpdateBuildingsToServer();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Stamps collection with network time rather than the device clock.
    /// </summary>
    public async static Task CollectBuilding(string id)
    {
        for (int i = 0; i < buildingStates.Count; i++)
        {
            if (buildingStates[i].id == id)
            {
                buildingStates[i].lastCollectedTimestamp = await GetNetworkTime();
                Debug.Log("Setting " + id + " last collected to " + buildingStates[i].lastCollectedTimestamp);
                break;
            }
        }
        await UpdateBuildingsToServer();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Has no break, so every entry with this id is moved; AddBuilding keeps ids unique.
    /// </summary>
    public async static Task RelocateBuilding(string id, Vector3 newPosition)
    {
        for (int i = 0; i < buildingStates.Count; i++)
        {
            if (buildingStates[i].id == id)
            {
                buildingStates[i].position = newPosition;
                Debug.Log("Relocating " + id + " to " + newPosition);
            }
        }
        Debug.Log("Going to update to server"+JsonConvert.SerializeObject(buildingStates));
        await UpdateBuildingsToServer();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Sends the full building list. A failure is only logged; local state is not rolled back.
    /// </summary>
    public async static Task UpdateBuildingsToServer()
    {
        var buildingsJson = JsonConvert.SerializeObject(buildingStates);
        Debug.Log(buildingsJson);
        var form = new WWWForm();
        form.AddField("name", username);
        form.AddField("buildings", buildingsJson);
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_buildings.php", form))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set buildings to " + buildingsJson);
            }

        }
    }

    /// <summary>
    /// A JSON null gives an empty list. Whenever it returns, it returns true.
    /// </summary>
    public static bool GetInventoryFromServer(string rawJson)
    {
        inventory = JsonConvert.DeserializeObject<List<InventoryEntry>>(rawJson);
        if(inventory == null)
        {
            Debug.Log("Failed to set inventory, server said : " + rawJson);
            inventory = new List<InventoryEntry>();
        }
        return true;
    }

    /// <summary>
    /// Matches on itemName. It increments the existing entry's Count, or adds a new entry with
    /// Count 1, then sends the full inventory.
    /// </summary>
    public async static void AddInventoryItem(InventoryItem item)
    {
        bool found = false;
        foreach (var invEntry in inventory)
        {
            if (invEntry.Item == item.itemName)
            {
                invEntry.Count++;
                found = true;
                break;
            }
        }
        if (!found)
        {
            inventory.Add(new InventoryEntry(item.itemName, 1));
        }
        await UpdateInventoryToServer();
        OnStateChanged.Invoke();
    }

    /// <summary>
    /// Rebuilds the list, decrementing every entry with a matching name in place and dropping those
    /// that fall below 1. A Count of 2 becomes 1 and is kept; a Count of 1 becomes 0 and is
    /// dropped. The inventory is sent even when nothing matched.
    /// </summary>
    public async static void RemoveInventoryItem(string item)
    {
        var oldInventory = inventory;
        inventory = new List<InventoryEntry>();
        foreach (var invEntry in oldInventory)
        {
            // The && short-circuits, so only entries with a matching name are decremented.
            if (invEntry.Item == item && --invEntry.Count < 1)
            { 
                continue; 
            }
            else
            {
                inventory.Add(invEntry);
            }
        }
        // Checks the old list, which still holds any dropped entries, so it shows whether the name
        // existed at all.
        if (!oldInventory.Any(invEntry => invEntry.Item == item))
            Debug.LogError("No item was removed from inventory");
        await UpdateInventoryToServer();
        OnStateChanged.Invoke();
    }

    public async static Task UpdateInventoryToServer()
    {
        var inventoryJson = JsonConvert.SerializeObject(inventory);
        Debug.Log(inventoryJson);
        var form = new WWWForm();
        form.AddField("name", username);
        form.AddField("inventory", inventoryJson);
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "set_inventory.php", form))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text != "0")
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to set inventory to " + inventoryJson);
            }

        }
    }

    /// <summary>
    /// Posts a trade offer with the asking amounts; note that the field name is "metals". Only a
    /// "0" reply removes one unit of the item, through RemoveInventoryItem, which returns void,
    /// sends the inventory itself and raises the event again later.
    /// </summary>
    public async static Task SellItem(string item, int coins_amount, int gems_amount, int metals_amount, int oxygen_amount)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", username);
        form.AddField("item", item);
        form.AddField("coins", coins_amount);
        form.AddField("gems", gems_amount);
        form.AddField("metals", metals_amount);
        form.AddField("oxygen", oxygen_amount);
        using (UnityWebRequest www = UnityWebRequest.Post(phpRoot + "add_trade.php", form))
        {
            UnityWebRequestAsyncOperation operation = www.SendWebRequest();
            while (!operation.isDone)
                await Task.Yield();

            if (www.downloadHandler.text == "0")
            {
                RemoveInventoryItem(item);
            }
            else
            {
                Debug.Log("Response : " + www.downloadHandler.text);
                Debug.LogWarning("Failed to add trade entry");
            }

        }
        OnStateChanged.Invoke();
    }

    
}

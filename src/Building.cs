/*
 * Keeps a building's level and last collection time in step with DBmanager's building states,
 * refreshed at Start and on each state change, and upgrades it by paying for and reporting the
 * next level.
 */
using UnityEngine;

public class Building : MonoBehaviour
{
    public BuildingData buildingData;
    public int curLevel;
    public System.DateTime lastCollected;

    void Start()
    {
        DBmanager.OnStateChanged.AddListener(RefreshData);
        RefreshData();
    }

    void OnDestroy()
    {
        DBmanager.OnStateChanged.RemoveListener(RefreshData);
    }

    void RefreshData()
    {
        foreach (var buildingState in DBmanager.buildingStates)
        {
            if (buildingState.id == buildingData.buildingName)
            {
                curLevel = buildingState.level;
                lastCollected = buildingState.lastCollectedTimestamp;
            }
        }
    }

    public async void Upgrade()
    {
        // The level is raised before indexing, so levels[curLevel] gives the new level's price and
        // xp.
        curLevel++;
        BuildingLevel level = buildingData.levels[curLevel];
        DBmanager.SetCoins(DBmanager.Coins - level.price);
        await DBmanager.UpgradeBuilding(buildingData.buildingName, curLevel);
        await DBmanager.SetXp(DBmanager.Xp + level.xpGain);
    }
}

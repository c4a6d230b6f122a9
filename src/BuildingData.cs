/*
 * Describes a building type as an asset: price, xp gain and stats for each level, whether it
 * produces a resource and which one, and a production rate per level. Building indexes levels by
 * its current level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BuildingStat
{
    public string name;
    public string value;
}

[Serializable]
public class BuildingLevel
{
    public int price;
    public int xpGain;
    public List<BuildingStat> stats;
}

[Serializable]
[CreateAssetMenu(menuName = "GameData/BuildingData", fileName = "BuildingData", order = 2)]
public class BuildingData : ScriptableObject
{
    public string buildingName;
    public string description;
    public List<BuildingLevel> levels;
    public bool collectable;
    public CollectablesData.ResourceType resourceType;
    /// <summary>
    /// Resource per second, one entry a level.
    /// </summary>
    public List<float> productinoRates;
}

using System;
using UnityEngine;

/// <summary>
/// What the server keeps of one building of the player; id is the building's buildingName.
/// </summary>
[Serializable]
public class BuildingState
{
    public string id;
    public int level;
    public Vector3 position;
    public DateTime lastCollectedTimestamp;

    public BuildingState(string id, int level, Vector3 position, DateTime lastCollectedTimestamp)
    {
        this.id = id;
        this.level = level;
        this.position = position;
        this.lastCollectedTimestamp = lastCollectedTimestamp;
    }
}

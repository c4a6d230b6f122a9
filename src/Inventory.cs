/*
 * Holds inventory counts keyed by item name and looks up shop item assets by name.
 */
using System;
using UnityEngine;

[Serializable]
public class InventoryEntry
{
    public string Item;
    public int Count;

    public InventoryEntry(string item, int count)
    {
        Item = item;
        Count = count;
    }
}
public static class Inventory
{
    /// <summary>
    /// Loads every asset under the Resources path on each call and returns the first whose itemName
    /// matches, or null. Every asset there must be an InventoryItem.
    /// </summary>
    public static InventoryItem GetInventoryItem(string itemName)
    {
        foreach (var item in Resources.LoadAll("ScriptableObjects/ShopItems"))
        {
            InventoryItem inventoryItem = item as InventoryItem;
            if(inventoryItem.itemName == itemName)
            {
                return inventoryItem;
            }
        }
        return null;
    }
}

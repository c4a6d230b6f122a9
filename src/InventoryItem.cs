/*
 * Shop item asset: name, coin price, gem price, stat and image.
 */
using System;
using UnityEngine;
[Serializable]
[CreateAssetMenu(menuName = "GameData/InventoryItem", fileName = "InventoryItem", order = 1)]
public class InventoryItem : ScriptableObject
{
    public string itemName;
    public int price;
    public int gems;
    public int stat;
    public Sprite image;
}

/*
 * Holds a shop entry: an item, its current stock and its maximum stock.
 */
using System;
using UnityEngine;

[Serializable]
public class ShopItem
{
    public ItemData item;
    public int maxStock;
    public int stock;
}

/*
 * Pairs an item with a count; serializable so Unity can show and save it.
 */
using UnityEngine;

[System.Serializable]
public class GainedItem
{
    public ItemData item;
    public int quantity;
}

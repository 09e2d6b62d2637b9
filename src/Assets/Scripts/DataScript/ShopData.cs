/*
 * Groups shop entries into lists, each with its own switches, and answers whether an item asset
 * appears in any of them.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ShopData : ScriptableObject {
	[System.Serializable]
	public class NestedList
	{
		public List< ShopItem > list;
		public Switches switches = new Switches();
	}
	public List< NestedList > list;

    /// <summary>
    /// Linear scan of every group, comparing item assets by reference.
    /// </summary>
    public bool CheckItemInCraftList(ItemData data)
    {
        for (int i = 0; i < list.Count; i++)
        {
            for (int j = 0; j < list[i].list.Count; j++)
            {
                if (data == list[i].list[j].item)
                {
                    return true;
                }
            }
        }
        return false;
    }
}

// The content of the menus: the codex's entries (three of each kind, all still unfound), the book that changes Aria's
// job (a consumable that the inventory uses, sold by the alchemy lab), and the shield that Aria holds in the job
// selection's preview.
using System.Collections.Generic;
using UnityEngine;

public static partial class Content
{
	public static ItemData JobChangeBook;

	static partial void FillMenus(GameManager gm, ItemManager im)
	{
		foreach (List<bool> kind in new[] { gm.codex.history, gm.codex.geography, gm.codex.trivia, gm.codex.rumor }) kind.AddRange(new[] { false, false, false });

		JobChangeBook = Build.Data<ItemData>("JobChangeBook", i =>
		{
			i.itemName = "JobChangeBook";
			i.itemIconName = "Icon_JobChangeBook";
			i.itemType = ITEMTYPE.CONSUMABLE;
			i.itemRarity = RARITY.RARE;
			i.itemCost = 500;
			i.itemMaxStack = 5;
			i.coroutine = "IE_SelectAriaJob";
		});
		im.itemDB.Add(JobChangeBook);
		im.itemShopDB.list[0].list.Add(TownStock(JobChangeBook, 1)); // sold by the alchemy lab

		((GameObject)Engine.Assets["SelectAriaJob"]).GetComponent<SelectAriaJob>().shield = TilaShield;
	}
}

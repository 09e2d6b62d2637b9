// The main menu windows that UIManager.mainMenus holds: party, inventory, quest, record, options (in that order).
using UnityEngine;

public static partial class Scenes
{
	static void BuildMainMenus(UIManager ui)
	{
		Transform window = ui.mainMenuWindow.transform;
		ui.mainMenus.Add(Build.Make<MainMenu_Party>("Party", window, false));
		ui.mainMenus.Add(Build.Make<MainMenu_Inventory>("Inventory", window, false));
		ui.mainMenus.Add(Build.Make<MainMenu_Quest>("Quest", window, false));
		ui.mainMenus.Add(Build.Make<MainMenu_Record>("Record", window, false));
		ui.mainMenus.Add(Build.Make<MainMenu_Options>("Options", window, false));
	}
}

// Stands in for the Steamworks.NET sample SteamManager: SteamAPI.Init fails where Steam is not running, so it never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized => false;
}

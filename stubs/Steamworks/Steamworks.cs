// Stands in for Steamworks.NET: Steam is not running here, so every call fails as it does then and no callback fires.
namespace Steamworks
{
	/// <summary>
	/// Only three of the Steamworks result codes exist here, numbered as in the real API.
	/// </summary>
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultInvalidParam = 8,
	}

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public static explicit operator AppId_t(uint value) => new AppId_t(value);
		public static explicit operator uint(AppId_t that) => that.m_AppId;
	}

	public struct CGameID
	{
		public ulong m_GameID;
		public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }
		public static explicit operator ulong(CGameID that) => that.m_GameID;
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	/// <summary>A registered callback; Steam never dispatches it here.</summary>
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		readonly DispatchDelegate m_Func;

		/// <summary>
		/// Only the function is kept; the Steamworks.NET class also offers Register, Unregister and
		/// Dispose, which this one lacks.
		/// </summary>
		Callback(DispatchDelegate func) { m_Func = func; }

		public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
	}

	public static class SteamApps
	{
		public static bool BIsDlcInstalled(AppId_t appID) => false;
	}

	public static class SteamUtils
	{
		/// <summary>No running Steam client, so no app id (k_uAppIdInvalid).</summary>
		public static AppId_t GetAppID() => new AppId_t(0);
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() => false;
		public static bool StoreStats() => false;
		public static bool ResetAllStats(bool bAchievementsToo) => false;
		public static bool SetStat(string pchName, int nData) => false;
		public static bool SetAchievement(string pchName) => false;

		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			return false;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			return false;
		}

		public static string GetAchievementDisplayAttribute(string pchName, string pchKey) => "";
	}
}

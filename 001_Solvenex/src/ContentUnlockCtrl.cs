/*
 * Tracks whether DLC may be played. A lazily created singleton seeds its flag from the game lobby
 * on first access, callers may overwrite it, and IsUnlockStageLevel_InNet answers per stage type.
 */
using Solvenex;
public class ContentUnlockCtrl
{
	private static ContentUnlockCtrl m_intance;

	public static ContentUnlockCtrl Instance
	{
		get
		{
			if (m_intance == null)
			{
				m_intance = new ContentUnlockCtrl();
				m_intance.Reset();
			}
			return m_intance;
		}
	}

	public bool isCanPlayDLC { get; protected set; }

	private void Reset()
	{
		isCanPlayDLC = NetworkMgr.gameLobbyCtrl.IsCanPlayDLC;
	}

	public void UnlockDLCContent(bool isUnlock)
	{
		isCanPlayDLC = isUnlock;
	}

	/// <summary>
	/// Non-DLC stages always pass. For DLC stages, single player uses isCanPlayDLC and every other
	/// game type reads punGameLobbyCtrl.canPlay_dlc.
	/// </summary>
	public bool IsUnlockStageLevel_InNet(StageType type)
	{
		bool result = true;
		if (type == StageType.DLC)
		{
			if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
			{
				result = isCanPlayDLC;
			}
			else
			{
				result = NetworkMgr.punGameLobbyCtrl.canPlay_dlc;
			}
		}
		return result;
	}
}

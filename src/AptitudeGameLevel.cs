/*
 * Adapts GameLevel to aptitude levels. It supplies the aptitude API and session uploader and turns
 * the base start and end logging into no-ops, so subclasses log "start" and "end" themselves
 * through LogStartOfAptitudeLevel and LogEndOfAptitudeLevel. It also builds a LevelStartInfo from
 * session data.
 */
using GameMetricsApi;
using UnityEngine;
using GameCommon;

public class AptitudeGameLevel: GameLevel 
{
	protected override IAPI GetApi()
    {
				return SCAPI.aptitudeInstance;
    }
    
	protected override SessionUploader GetSessionUploader()
    {
				return LevelUtils.AptitudeSessionUploader();
    }

	protected override void LogLevelStart()
	{
		// No-op.
	}
	
	protected override void LogLevelEnd()
	{
		// No-op.
	}
	
	protected void LogStartOfAptitudeLevel()
	{
		var api = GetApi();
		api.Log("start", levelId);
	}
	
	protected void LogEndOfAptitudeLevel()
	{
		var api = GetApi();
		api.Log("end", levelId);
		
		// On the session's last aptitude level a "gameend" entry is logged after "end".
		if (SessionInfo.instance.atLastAptitudeLevel)
		{
			api.Log("gameend", levelId);
		}
	}

	protected class LevelStartInfo
	{
		public readonly TimeLimit timeLimit;
		public readonly int totalItems;
		public readonly int itemsRemaining;
		public readonly bool resuming;

		public LevelStartInfo(TimeLimit timeLimit, int totalItems, int itemsRemaining, bool resuming)
		{
			this.timeLimit = timeLimit;
			this.totalItems = totalItems;
			this.itemsRemaining = itemsRemaining;
			this.resuming = resuming;
		}
	}

	protected LevelStartInfo GetLevelStartInfo()
	{
		var sessionInfo = SessionInfo.instance;
		var level = sessionInfo.GetLevelInfo(levelId); // can be null!
		var progress = sessionInfo.GetLevelProgressInfo(levelId); // can be null!
		
		// Missing level info falls back to 600 seconds and 10 items; with no progress the level
		// starts fresh with every item remaining and is not resuming.
		var totalSeconds = level != null ? level.totalSeconds : 600.0f;
		float? startTime = progress != null ? progress.startTime : (float?) null;
		var totalItems = level != null ? level.totalItems : 10;
		var itemsRemaining = progress != null ? progress.itemsRemaining : totalItems;
		var resuming = progress != null;

		return new LevelStartInfo(
			new TimeLimit(totalSeconds, startTime),
			totalItems,
			itemsRemaining,
			resuming
		);
	}
}

using GameMetricsApi;
using UnityEngine;
using GameCommon;

public class PersonalityGameLevel : GameLevel
{
	protected override IAPI GetApi()
	{
		return SCAPI.personalityInstance;
	}

	protected override SessionUploader GetSessionUploader()
	{
		return LevelUtils.PersonalitySessionUploader();
	}

	protected override void LogLevelStart()
	{
		GetApi().Log("start", levelId);
	}

	protected override void LogLevelEnd()
	{
		GetApi().Log("end", levelId);
	}
}

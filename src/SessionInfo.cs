using System.Collections.Generic;
using GameCommon.Aptitude;
using UnityEngine;

/// <summary>
/// What the server said about the current session: its levels in play order, progress, completed
/// levels and scores. Filled by SessionFiller at login, cleared before each login attempt.
/// </summary>
public class SessionInfo {

    public class LevelInfo {
        public string id;
        public LevelType type;
        public float totalSeconds;
        public int totalItems;
        /// <summary>
        /// Aptitude items whose chart images are downloaded before the level, keyed by item id.
        /// </summary>
        public Dictionary<int, NumericalReasoningChart> precursoryItemInfo = new Dictionary<int, NumericalReasoningChart>();
    }

    public class LevelProgressInfo {
        public string id;
        public int itemsRemaining;
        public float secondsElapsed;

        /// <summary>
        /// Start time on the Time.realtimeSinceStartup clock (as TimeLimit takes it) that gives
        /// secondsElapsed at the moment it is read.
        /// </summary>
        public float startTime {
            get { return Time.realtimeSinceStartup - secondsElapsed; }
        }
    }

    public class LevelScoreItem {
        public string name;
        public int? quantityHundredths;
        public int score;
    }

    public static readonly SessionInfo instance = new SessionInfo();

    public List<LevelInfo> levels = new List<LevelInfo>();
    public List<LevelProgressInfo> progress = new List<LevelProgressInfo>();
    public List<string> completedLevels = new List<string>();
    public List<LevelScoreItem> currentLevelScoreItems = new List<LevelScoreItem>();
    public int gameScore;
    public string playerKey;
    public string sessionKeyPrs;
    public string sessionKeyApt;
    public string supportEmail;
    public string surveyUrl;
    public bool hasStartedGame;
    /// <summary>
    /// True when the server listed levels but none of them is known to this game.
    /// </summary>
    public bool hasNoLevels;
    public bool? lastSessionUploadSuccessful;

    public bool hasPersonalityLevels {
        get { return levels.Exists(l => l.type == LevelType.PERSONALITY); }
    }

    public bool hasAptitudeLevels {
        get { return levels.Exists(l => l.type == LevelType.APTITUDE); }
    }

    public bool allLevelsCompleted {
        get { return levels.TrueForAll(l => completedLevels.Contains(l.id)); }
    }

    /// <summary>
    /// True when every aptitude level other than the current scene's is completed.
    /// </summary>
    public bool atLastAptitudeLevel {
        get {
            string currentId = LevelUtils.GetCurrentLevelId();
            return levels.TrueForAll(l => l.type != LevelType.APTITUDE || l.id == currentId || completedLevels.Contains(l.id));
        }
    }

    /// <summary>
    /// The first level, in play order, that has progress and is not completed; null if none.
    /// </summary>
    public LevelInfo levelInProgress {
        get { return levels.Find(l => !completedLevels.Contains(l.id) && GetLevelProgressInfo(l.id) != null); }
    }

    public LevelInfo GetLevelInfo(string levelId) {
        return levels.Find(l => l.id == levelId);
    }

    public LevelProgressInfo GetLevelProgressInfo(string levelId) {
        return progress.Find(p => p.id == levelId);
    }

    /// <summary>
    /// The first level, in play order, that is not completed; null if all are.
    /// </summary>
    public string GetNextLevelId() {
        LevelInfo next = levels.Find(l => !completedLevels.Contains(l.id));
        return next != null ? next.id : null;
    }

    public void RecordLevelCompleted(string levelId) {
        if (!completedLevels.Contains(levelId)) {
            completedLevels.Add(levelId);
        }
        progress.RemoveAll(p => p.id == levelId);
    }

    public void Clear() {
        levels.Clear();
        progress.Clear();
        completedLevels.Clear();
        currentLevelScoreItems = new List<LevelScoreItem>();
        gameScore = 0;
        playerKey = sessionKeyPrs = sessionKeyApt = null;
        supportEmail = surveyUrl = null;
        hasStartedGame = false;
        hasNoLevels = false;
        lastSessionUploadSuccessful = null;
    }
}

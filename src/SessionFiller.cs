using System;
using System.Collections;
using System.Collections.Generic;
using GameCommon.Aptitude;
using GameMetricsApi;
using LitJson;

/// <summary>
/// Fills SessionInfo from the validate_session replies of both APIs.
/// </summary>
public static class SessionFiller {

    private const int API_CODE_OK = 1014;
    private const int API_CODE_OK_RESUME_SESSION = 1015;

    /// <summary>
    /// Only replies with an OK code are read. Levels unknown to GlobalConsts are dropped; the rest
    /// are ordered starting with the level_order type and then alternating types while both last.
    /// </summary>
    public static void FillSessionInfo(INetworkResponse responsePrs, INetworkResponse responseApt, int apiCodePrs, int apiCodeApt,
                                       string playerKey, string sessionKeyPrs, string sessionKeyApt) {
        SessionInfo info = SessionInfo.instance;
        info.playerKey = playerKey;
        info.sessionKeyPrs = sessionKeyPrs;
        info.sessionKeyApt = sessionKeyApt;

        var knownLevels = new List<SessionInfo.LevelInfo>();
        int listedLevels = 0;
        LevelType? levelOrder = null;

        foreach (var reply in new[] { new { response = responsePrs, code = apiCodePrs }, new { response = responseApt, code = apiCodeApt } }) {
            if ((reply.code != API_CODE_OK && reply.code != API_CODE_OK_RESUME_SESSION) || reply.response == null) {
                continue;
            }

            JsonData body = reply.response.serverResponse;

            info.supportEmail = info.supportEmail ?? GetString(body, "support_email");
            info.surveyUrl = info.surveyUrl ?? GetString(body, "survey_url");

            JsonData started = Get(body, "has_started_game");
            if (started != null && started.IsBoolean && (bool)started) {
                info.hasStartedGame = true;
            }

            LevelType parsedOrder;
            if (levelOrder == null && Enum.TryParse(GetString(body, "level_order"), out parsedOrder)) {
                levelOrder = parsedOrder;
            }

            foreach (JsonData level in Items(Get(body, "levels"))) {
                listedLevels++;
                SessionInfo.LevelInfo levelInfo = ParseLevel(level);
                if (levelInfo != null && !knownLevels.Exists(l => l.id == levelInfo.id)) {
                    knownLevels.Add(levelInfo);
                }
            }

            foreach (JsonData completed in Items(Get(body, "completed_levels"))) {
                if (completed.IsString && !info.completedLevels.Contains((string)completed)) {
                    info.completedLevels.Add((string)completed);
                }
            }

            foreach (JsonData levelProgress in Items(Get(body, "progress"))) {
                string id = GetString(levelProgress, "level");
                if (id != null && info.GetLevelProgressInfo(id) == null) {
                    info.progress.Add(new SessionInfo.LevelProgressInfo {
                        id = id,
                        itemsRemaining = (int)GetNumber(levelProgress, "items_remaining"),
                        secondsElapsed = (float)GetNumber(levelProgress, "seconds_elapsed")
                    });
                }
            }
        }

        info.hasNoLevels = listedLevels > 0 && knownLevels.Count == 0;
        info.levels = OrderLevels(knownLevels, levelOrder ?? LevelType.PERSONALITY);
    }

    private static List<SessionInfo.LevelInfo> OrderLevels(List<SessionInfo.LevelInfo> levels, LevelType firstType) {
        var remaining = new List<SessionInfo.LevelInfo>(levels);
        var ordered = new List<SessionInfo.LevelInfo>();
        LevelType type = firstType;

        while (remaining.Count > 0) {
            SessionInfo.LevelInfo next = remaining.Find(l => l.type == type) ?? remaining[0];
            remaining.Remove(next);
            ordered.Add(next);
            type = next.type.Opposite();
        }

        return ordered;
    }

    /// <summary>
    /// Returns null for ids that neither GlobalConsts scene table knows.
    /// </summary>
    private static SessionInfo.LevelInfo ParseLevel(JsonData level) {
        string id = GetString(level, "id");
        LevelType type;

        if (id != null && GlobalConsts.PERSONALITY_LEVEL_ID_TO_SCENE.ContainsKey(id)) {
            type = LevelType.PERSONALITY;
        } else if (id != null && GlobalConsts.APTITUDE_LEVEL_ID_TO_SCENE.ContainsKey(id)) {
            type = LevelType.APTITUDE;
        } else {
            return null;
        }

        var levelInfo = new SessionInfo.LevelInfo {
            id = id,
            type = type,
            totalSeconds = (float)GetNumber(level, "total_seconds"),
            totalItems = (int)GetNumber(level, "total_items")
        };

        foreach (JsonData item in Items(Get(level, "precursory_items"))) {
            int itemId = (int)GetNumber(item, "item_id");
            levelInfo.precursoryItemInfo[itemId] = new NumericalReasoningChart(itemId, (int)GetNumber(item, "stem_id"), GetString(item, "image_url"));
        }

        return levelInfo;
    }

    private static JsonData Get(JsonData obj, string key) {
        return (obj != null && obj.IsObject && ((IDictionary)obj).Contains(key)) ? obj[key] : null;
    }

    private static string GetString(JsonData obj, string key) {
        JsonData value = Get(obj, key);
        return (value != null && value.IsString) ? (string)value : null;
    }

    /// <summary>
    /// Reads an int, long or double value; 0 when missing.
    /// </summary>
    private static double GetNumber(JsonData obj, string key) {
        JsonData value = Get(obj, key);
        if (value == null) {
            return 0;
        } else if (value.IsDouble) {
            return (double)value;
        } else if (value.IsLong) {
            return (long)value;
        } else if (value.IsInt) {
            return (int)value;
        }
        return 0;
    }

    private static IEnumerable<JsonData> Items(JsonData array) {
        if (array != null && array.IsArray) {
            foreach (JsonData item in (IList)array) {
                yield return item;
            }
        }
    }
}

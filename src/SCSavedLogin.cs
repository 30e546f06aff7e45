using GameCommon;

/// <summary>
/// The game's saved login: GameCommon.SavedLogin (its Save and Delete included) with Load giving
/// this type.
/// </summary>
public class SCSavedLogin : SavedLogin {

    private SCSavedLogin(SavedLogin saved)
        : base(saved.playerKey, saved.sessionKeyPrs, saved.sessionKeyApt, saved.pin) {
    }

    /// <summary>
    /// Null when no login is saved in dir.
    /// </summary>
    public static new SCSavedLogin Load(string dir) {
        SavedLogin saved = SavedLogin.Load(dir);
        return saved == null ? null : new SCSavedLogin(saved);
    }
}

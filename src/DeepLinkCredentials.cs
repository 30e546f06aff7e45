using System;
using UnityEngine;

/// <summary>
/// Login credentials from the launch url's query, e.g. "?player_key=alice&amp;hash=1234". Lives on an
/// object named "DeepLinkCredentials", where the title screen looks for it.
/// </summary>
public class DeepLinkCredentials : MonoBehaviour {

    public string playerKey;
    public string passwordHash;

    public void Awake() {
        string url = Application.absoluteURL;
        int queryStart = string.IsNullOrEmpty(url) ? -1 : url.IndexOf('?');
        if (queryStart < 0) {
            return;
        }

        foreach (string pair in url.Substring(queryStart + 1).Split('&', '#')) {
            string[] parts = pair.Split(new[] { '=' }, 2);
            if (parts.Length != 2) {
                continue;
            }

            string value = Uri.UnescapeDataString(parts[1].Replace('+', ' '));
            if (parts[0] == "player_key") {
                playerKey = value;
            } else if (parts[0] == "hash") {
                passwordHash = value;
            }
        }
    }
}

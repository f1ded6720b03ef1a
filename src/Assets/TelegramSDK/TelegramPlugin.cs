/*
 * Bridges the game to a Telegram Mini App. Incoming event names are parsed into TelegramEvent
 * values, passed to onEventCallback subscribers, and used to move the lobby into or out of a room.
 * The platform queries for fullscreen, orientation, expansion, start parameter and user id return
 * empty or false here, so referral codes come from DataManager first. getReferralCode feeds
 * getTelegramReferralLink and getMyReferralLink, and shareReferralLink opens Telegram's share page
 * with the result.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

#endregion

public class TelegramPlugin : MonoSingleton<TelegramPlugin> {

    public const string BOT_NAME = "SocialDiceBot";
    public const string APP_NAME = "dice";
    public const string REFERRAL_PREFIX = "ref_";

    public static string EDITOR_TELEGRAM_ID = "user=%7B%22id%22%3A1000000001%2C%22first_name%22%3A%22Test%22%2C%22last_name%22%3A%22%22%2C%22username%22%3A%22test_player%22%2C%22language_code%22%3A%22ko%22%2C%22allows_write_to_pm%22%3Atrue%2C%22photo_url%22%3A%22https%3A%5C%2F%5C%2Fphotos.example%5C%2Fuserpic%5C%2F320%5C%2Fexample.svg%22%7D&chat_instance=1000000000000000001&chat_type=sender&auth_date=1700000000&signature=SIGNATURE_PLACEHOLDER&hash=HASH_PLACEHOLDER";

    /// <summary>
    /// Every event name is appended here before it is parsed, so names that then fail to parse are
    /// still recorded; the list is never cleared.
    /// </summary>
    private List<string> receivedEvents = new List<string>();
    public delegate void OnEventCallback(TelegramEvent telegramEvent);
    [field: HideInInspector]
    public static event OnEventCallback onEventCallback;

    public static string getInitData() {
        return string.Empty;
    }

    /// <summary>
    /// Enum.Parse accepts a member name or a numeric string such as "1". Any other text throws
    /// ArgumentException after the name is logged and recorded. Subscribers run before the lobby
    /// reacts.
    /// </summary>
    public void onEvent(string eventType) {
        receivedEvents.Add(eventType);
        Debug.Log(eventType);
        onEventCallback?.Invoke((TelegramEvent) Enum.Parse(typeof(TelegramEvent), eventType));
        // Activated calls RoomInOut(false) and Deactivated calls RoomInOut(true); all other events
        // only reach subscribers.
        if ((TelegramEvent)Enum.Parse(typeof(TelegramEvent), eventType) == TelegramEvent.Activated) {
            MonoSingleton<LobbyManager>.instance.RoomInOut(false);
        } else if ((TelegramEvent)Enum.Parse(typeof(TelegramEvent), eventType) == TelegramEvent.Deactivated) {
            MonoSingleton<LobbyManager>.instance.RoomInOut(true);
        }
    }

    public void pInitEvent() {
    }

    public static bool pIsActive() {
        return false;
    }

    public static bool pIsFullScreen() {
        return false;
    }

    public static void pRequestFullscreen() {
    }

    public static void pExitFullscreen() {
    }

    public static bool pIsOrientationLocked() {
        return false;
    }

    public static void lockOrientation() {
    }

    public static void unlockOrientation() {
    }

    public static bool isExpanded() {
        return false;
    }

    public static void expand() {
    }

    public static void pClose() {
    }

    public static string getStartParam() {
        return string.Empty;
    }

    public static string getUserId() {
        return string.Empty;
    }

    /// <summary>
    /// Strips the prefix from the start parameter, so "ref_42" gives "42". A parameter without the
    /// prefix, or an empty one, gives an empty string.
    /// </summary>
    public static string getReferrerId() {
        var startParam = getStartParam();
        if (!string.IsNullOrEmpty(startParam) && startParam.StartsWith(REFERRAL_PREFIX))
        {
            return startParam.Substring(REFERRAL_PREFIX.Length);
        }
        return string.Empty;
    }

    /// <summary>
    /// A non-empty REFERRAL_CODE from DataManager wins; otherwise the user id is used, which can be
    /// empty, making both link builders return empty.
    /// </summary>
    public static string getReferralCode() {
        var userId = MonoSingleton<DataManager>.instance.REFERRAL_CODE;
        if (string.IsNullOrEmpty(userId))
        {
            userId = getUserId();
        }
        return userId;
    }

    public static string getTelegramReferralLink() {
        var myUserId = getReferralCode();
        if (string.IsNullOrEmpty(myUserId))
        {
            return string.Empty;
        }

        return $"https://t.me/{BOT_NAME}/{APP_NAME}?startapp={REFERRAL_PREFIX}{myUserId}";
    }

    /// <summary>
    /// Inside Telegram, or when no landing URL is set, this returns the t.me app link. Otherwise it
    /// returns the landing URL with the code as its ref query value, so code "42" appends
    /// "?ref=42".
    /// </summary>
    public static string getMyReferralLink() {
        var myUserId = getReferralCode();
        if (string.IsNullOrEmpty(myUserId))
        {
            return string.Empty;
        }

        if (MonoSingleton<DataManager>.instance.IS_TELEGRAM)
        {
            return getTelegramReferralLink();
        }
        else
        {
            if (string.IsNullOrEmpty(MonoSingleton<Global>.instance.URL_LANDING))
            {
                return getTelegramReferralLink();
            }

            return $"{MonoSingleton<Global>.instance.URL_LANDING}?ref={myUserId}";
        }
    }

    public static void shareReferralLink(string message = "") {
        var link = getMyReferralLink();
        if (string.IsNullOrEmpty(link))
        {
            return;
        }

        if (string.IsNullOrEmpty(message))
        {
            message = "Play Social Dice with me!";
        }
        // Both link and message are escaped with Uri.EscapeDataString, so characters such as & or
        // ? inside them cannot split the share query.
        Application.OpenURL($"https://t.me/share/url?url={Uri.EscapeDataString(link)}&text={Uri.EscapeDataString(message)}");
    }

    /// <summary>
    /// Names must match the strings onEvent receives, and the explicit numbers are what numeric
    /// event strings parse to.
    /// </summary>
    public enum TelegramEvent {
        Activated = 1,
        Deactivated = 2,
        MainButtonClicked = 3,
        SecondaryButtonClicked = 4,
        BackButtonClicked = 5,
        SettingsButtonClicked = 6,
        FullscreenChanged = 7,
        DeviceOrientationChanged = 8
    }
}

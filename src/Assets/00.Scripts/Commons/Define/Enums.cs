// 서버와 같은 번호를 쓰는 enum과 상수
public enum ServerType { Main, Test, Local }

/// <summary>
/// Members after Stop count up from it, so T_Ready is 1 and S_Ranking is 7; inserting or moving a
/// member renumbers every one after it.
/// </summary>
public enum PlayStatusType
{
    Stop = 0,
    T_Ready,
    S_Bet_Prolog,
    S_Bet_User,
    S_Bet_Epilogue,
    S_Result,
    S_Lotto,
    S_Ranking,
}

/// <summary>
/// Numbering starts at 1, so default(RoomType), as in an unset field, is 0 and matches no member;
/// GiftType, ItemType and ItemUnitType also start at 1.
/// </summary>
public enum RoomType
{
    Min_1_10_100 = 1,
    Min_10_100_1000 = 2,
}

public enum UserType
{
    USER_GUEST = 0,
    USER_NORMAL = 1,
    USER_ADMIN_SUPER = 8,
    USER_ADMIN_USER = 9,
}

public enum GiftType
{
    Lost = 1,
    Ranker = 2,
    SYSTEM = 3,
    Lotto_C = 4,
}

public enum ItemType
{
    Chipbox = 1,
    ChipIn_Only = 2,
    Essence_1 = 3,
}

public enum ItemUnitType
{
    Count = 1,
    Time = 2,
}

public enum ItemFromType { Inven, Shop }

public enum FRIEND_TYPE
{
    Friend = 0,
    Mentor = 1,
}

/// <summary>
/// PlayerPrefsManager builds keys as "PUSH_" plus the member name, so renaming a member loses its
/// stored flag.
/// </summary>
public enum PushType { More, Lotto, Ranker, Exchange }

public enum MsgType { MB_OK, MB_OK_CANCEL, MB_RETRY, MB_EXIT }

public enum eBoxTabType { BOX, BAR, WAITING, INPUT, COUNT }

public enum eString { MSG_BUTTON_OK, MSG_BUTTON_CANCEL, MSG_BUTTON_RETRY, MSG_BUTTON_EXIT }

public enum eSound
{
    BET_START,
    BET_END,
    CHIP_DROP,
    CHIP_FLY,
    CHIP_STATCK,
    DICE_DROP,
    JACKPOT,
    LUCKYBAG_SHOW,
    PRIZE_03,
    PRIZE_04,
}

public static class ConnectType
{
    public const int CONNECT_MAIN = 0;
    public const int CONNECT_MAIN_2 = 1;
    public const int CONNECT_MAIN_3 = 2;
}

public static class ItemCode
{
    public const int PICK_3 = 71;
    public const int PICK_4 = 72;
}

namespace GameProtocol { }
namespace DortaFen.Admin { }

/*
 * Returns fixed English button texts from a static table shared by all instances; a key missing
 * from the table falls back to its enum name.
 */
using System.Collections.Generic;

public class GameString : MonoSingleton<GameString>
{
    static readonly Dictionary<eString, string> m_mapString = new Dictionary<eString, string>()
    {
        { eString.MSG_BUTTON_OK, "OK" },
        { eString.MSG_BUTTON_CANCEL, "Cancel" },
        { eString.MSG_BUTTON_RETRY, "Retry" },
        { eString.MSG_BUTTON_EXIT, "Exit" },
    };

    public string GetString(eString key)
    {
        string str;
        return m_mapString.TryGetValue(key, out str) ? str : key.ToString();
    }
}

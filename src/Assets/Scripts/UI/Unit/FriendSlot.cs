/*
 * Fills one friend row with the friend's name, a mentor mark, the row number, and a status that
 * reads Online or a rough time since the friend last logged out.
 */
using UnityEngine;

public class FriendSlot : MonoBehaviour
{
    public UILabel labelNo;
    public UILabel labelName;
    public UILabel labelStatus;

    public GameObject objMentorMark;
    public GameObject objBgBtn;

    public void InitSet(pktFriend pFriend, int nNo)
    {
        labelName.text = pFriend.szName;

        objMentorMark.SetActive(pFriend.eType == (int)FRIEND_TYPE.Mentor);

        string szLastLogout = pFriend.szLastLogout;

        // Any string shorter than five characters, including an empty one, is shown as Online.
        if (szLastLogout.Length < 5)
        {
            labelStatus.text = "Online";
        }
        else
        {
            System.DateTime dateLogout;
            // Text that does not parse as a date is shown as Offline.
            if (System.DateTime.TryParse(szLastLogout, out dateLogout))
            {
                System.TimeSpan diff = System.DateTime.UtcNow - dateLogout;

                // A logout time in the future is treated as zero, so it shows 0h ago.
                if (diff.TotalSeconds < 0)
                {
                    diff = System.TimeSpan.Zero;
                }
                string result;
                // Under a day shows hours, under 30 days shows days, and beyond that shows 30-day
                // months, so 45 days shows as 1mo ago.
                if (diff.TotalDays < 1)
                    result = string.Format("{0}h ago", (int)diff.TotalHours);
                else if (diff.TotalDays < 30)
                    result = string.Format("{0}d ago", (int)diff.TotalDays);
                else
                    result = string.Format("{0}mo ago", (int)(diff.TotalDays / 30));

                labelStatus.text = result;
            }
            else
            {
                labelStatus.text = "Offline";
            }
        }

        labelNo.text = nNo.ToString();
    }
}

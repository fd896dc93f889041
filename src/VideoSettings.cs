/*
 * Stores a per-video HQ choice as a PlayerPrefs int keyed by the id plus "_isHQ"; an unset entry
 * reads as false.
 */
using UnityEngine;

public class VideoSettings
{
    public static bool IsHQ(string videoID)
    {
        return PlayerPrefs.GetInt(IsHQKey(videoID), 0) != 0;
    }

    public static void SetIsHQ(string videoID, bool isHQ)
    {
        PlayerPrefs.SetInt(IsHQKey(videoID), isHQ ? 1 : 0);
    }

    private static string IsHQKey(string videoID)
    {
        return videoID + "_isHQ";
    }
}

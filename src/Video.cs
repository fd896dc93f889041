/*
 * Serializable records for a video with its pricing, format and access fields, a wrapper array of
 * them, and a stats record pairing a serial number and API key with a video id.
 */
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class VideoObject
{
    public int id;
    public string title;
    public string description;
    public string year;
    public int time;
    public string artist_first_name;
    public string artist_second_name;
    public string credits;
    public string price;
    public string video;
    public string video_hq;
    /// <summary>
    /// Ints here, whereas VideoControl.InitVideo takes formats as strings "0" to "2".
    /// </summary>
    public int video_format;
    public int video_format_hq;
    public int type;
    public int status;
    public string created_at;
    public string updated_at;
    public string photos;
    public string purchase_status;
    public string start_time;
    public string hq;
    public int user_type;
    public int is_unlocked;
    public int is_featured;

    public bool isUnlocked
    {
        // Only the value 1 reads true; 0, 2 or any other int is false.
        get { return is_unlocked == 1; }
    }
    public bool isFeatured
    {
        get { return is_featured == 1; }
    }

}

[System.Serializable]
public class VideosObject
{
    public VideoObject[] videos;
}

[System.Serializable]
public class VideoStatsObject
{
    public string serial_number;
    public string api_key;
    public string video_id;
}

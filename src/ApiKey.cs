/*
 * Keeps one API key string in Unity PlayerPrefs, with static calls to read, store, remove and test
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ApiKey: MonoBehaviour
{
    public static string GetApiKey()
    {
        return PlayerPrefs.GetString("apiKey");
    }

    public static void SetApiKey(string apiKey)
    {
        PlayerPrefs.SetString("apiKey", apiKey);  
    }

    public static void DeleteApiKey() {
        PlayerPrefs.DeleteKey("apiKey");
    }

    public static bool IssetApiKey() {
        // A missing entry reads back as empty, so it tests false.
        return PlayerPrefs.GetString("apiKey") != "";
    }
}

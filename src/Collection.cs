/*
 * Serializable records for a collection with its counts and timestamps, plus a wrapper holding an
 * array of them.
 */
using UnityEngine;

[System.Serializable]
public class CollectionObject
{
    public int id;
    public string title;
    public string created_at;
    public string updated_at;
    public int video_count;
    public int user_count;
}

[System.Serializable]
public class CollectionsObject
{
    public CollectionObject[] collections;
}

/*
 * Serializable data for an API key reply and for a serial number paired with a code.
 */
using UnityEngine;

[System.Serializable]
public class ApiKeyObject
{
    public string api_key;
}

[System.Serializable]
public class AuthCode
{
    public string serial_number;
    public string code;
}

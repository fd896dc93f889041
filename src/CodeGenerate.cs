/*
 * Returns four random decimal digits as a string with leading zeros kept, such as "0473".
 */
using UnityEngine;

public class CodeGenerate : MonoBehaviour
{
    public static string GetCode()
    {
        string code = "";
    
        for (int i = 0; i < 4; i++)
        {
            code +=  "0123456789"[Random.Range(0, 10)].ToString();
        }

        return code;
    }
}

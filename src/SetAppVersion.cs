using UnityEngine;
using UnityEngine.UI;

public class SetAppVersion : MonoBehaviour
{
    /// <summary>
    /// Shown on this object's Text as "APP VERSION: 1.4".
    /// </summary>
    private string appVersion = "1.4";

    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Text>().text = "APP VERSION: " + appVersion;
    }
}

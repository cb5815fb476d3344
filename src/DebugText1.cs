/*
 * Each frame shows the name of MainScript.UI_object_under_cursor, or that it is null; the panel
 * stays active only if MainScript.DEBUG is set at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugText1 : MonoBehaviour // Kreisā puse
{
    public Text debugText1;

    void Start()
    {
        gameObject.SetActive(MainScript.DEBUG);
    }

    // Update is called once per frame
    void Update()
    {              
        if (MainScript.UI_object_under_cursor != null)
        {
            debugText1.text = "UI_object_under_cursor  " + MainScript.UI_object_under_cursor.name;
        }
        else
        {
            debugText1.text = "UI_object_under_cursor = null";
        }
    }
}

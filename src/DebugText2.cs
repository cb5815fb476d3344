/*
 * When MainScript.DEBUG is set, shows each frame the target frame rate, not a measured one, and
 * MainScript.dropFPStimer.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugText2 : MonoBehaviour {
  
    public Text debugText2;   
    public static string TextValue2;

    void Start()
    {
        gameObject.SetActive(MainScript.DEBUG);
    }
    void Update()
    {
        debugText2.text = "FPS " + Application.targetFrameRate + " | timer " + MainScript.dropFPStimer;        
    }
    
}

/*
 * Shows on screen the shared debug string that other classes append lines to, while
 * MainScript.DEBUG is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugText3 : MonoBehaviour {

    public Text debuText3;
    public static bool colider;
    public static GameObject coliderObject;   
    public static Ray ray;
    public static Vector3 mousePos;
    public static string debug;

    private float timer;
    private int count;
    
    void Start()
    {
        debug = "";
        gameObject.SetActive(MainScript.DEBUG);
    }
    void Update()
    {
        debuText3.text = "Debug: " + debug;

        timer += Time.deltaTime;
        if (timer > 0.1f)
        {
            // The line count is refreshed only every 0.1 s, so once it passes 35 the first 10
            // characters are cut every frame until the next recount.
            count = debug.Split('\n').Length - 1;
            timer = 0;
        }

        // Lai netērē resursus
        if (count > 35)
        {            
            debug = debug.Substring(10, debug.Length - 10);
        }
    }    
    public Collider2D IsTouchingMouse()
    {
        return Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.nearClipPlane)));
    } 
}

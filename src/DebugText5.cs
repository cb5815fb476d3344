/*
 * Each frame shows MainScript.objColliderUnderCursor; the panel stays active only if
 * MainScript.DEBUG is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugText5 : MonoBehaviour   // Labajā stūrī
{
    public Text debugText5;

    void Start()
    {
        gameObject.SetActive(MainScript.DEBUG);
    }
    void Update()
    {        
        debugText5.text = "selectedObjColider " + MainScript.objColliderUnderCursor;
    }
}

/*
 * Writes ENTER or EXIT and the GameObject's name to the Unity log whenever its pointer enter or
 * exit method is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonTest : MonoBehaviour {
    public void OnPointerEnter(PointerEventData eventData)
    {
        Debug.Log("ENTER " + gameObject.name);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Debug.Log("EXIT " + gameObject.name);
    }
}

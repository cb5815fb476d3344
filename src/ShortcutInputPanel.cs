using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Edits the shortcut command of the element picked through the context menu. A click on empty
/// space closes it.
/// </summary>
public class ShortcutInputPanel : MonoBehaviour
{
    public static System.Action<string> OnUpdateCommandEvent;
    public InputField inputField;
    void OnEnable()
    {
        MainScript.OnClikedOnEmptyPlaceEvent += Close;

        // With no target element or no field bound, the field keeps its previous text.
        if (MainScript.selectedElementForContextMenu == null)
        {
            return;
        }

        if (inputField == null)
        {
            return;
        }

        inputField.text = MainScript.selectedElementForContextMenu.GetComponent<ElementBase>().Shortcut;      
    }

    void OnDisable()
    {
        MainScript.OnClikedOnEmptyPlaceEvent -= Close;
    }

    public void SubmitCommand()
    {
        // An empty input is ignored, but the panel still closes and a save is scheduled.
        if(inputField.text.Length > 0)
        {
            Utils.Log("ShortcutInputField >>> SubmitCommand() " + inputField.text);
            OnUpdateCommandEvent?.Invoke(inputField.text);
        }
        Close();
    }

    public void Close()
    {
        gameObject.SetActive(false);
        SaveLoadManager.SetSaveTimer(10, "ShortcutInputPanel >> Close");
    }
}

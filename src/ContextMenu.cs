/*
 * Panel of controls for the element in MainScript.selectedElementForContextMenu. Open shows the
 * controls that fit the element's tag and loads its values. The controls then edit that element,
 * or every selected element in the case of grid alignment. The grid toggle and the extra toggle
 * also raise static events. Deleting removes one or all selected objects. The panel hides itself
 * in Start, and while enabled it closes on MainScript's empty-place click, scheduling a save one
 * minute later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ContextMenu : MonoBehaviour {

    public Toggle toggleAllignToGrid;
    public Toggle toggle0;
    public Text textSortingOrder;
    public Button btnIncSortingOrder;
    public Button btnDecSortingOrder;
    public InputField inputFieldSortingOrder;
    public static event Action<bool> OnAllignToGridToggleEvent;
    public static event Action<bool> OnToggle_0_ChangedEvent;

    // Start is called before the first frame update
    void Start()
    {
        // Start runs once, on first enabling, so the panel hides right away; Open does not
        // activate it, so whoever shows the menu must do so.
        gameObject.SetActive(false);
       
        toggleAllignToGrid.onValueChanged.AddListener(v =>
        {
            OnAllignToGridToggleEvent?.Invoke(v);

            SetElementAllignToGrid(v);

            // For a Ghost the extra toggle is shown only while grid alignment is off.
            if (MainScript.selectedElementForContextMenu.GetComponent<Ghost>() != null)
                toggle0.gameObject.SetActive(!toggleAllignToGrid.isOn);
        });

        toggle0.onValueChanged.AddListener(v =>
        {
            OnToggle_0_ChangedEvent?.Invoke(v);
        });

        inputFieldSortingOrder.onValueChanged.AddListener(OnInputFieldSortingOrderValueChanged);
    }
    void OnEnable()
    {
        // Subscribed only while enabled, so a click on an empty place closes the menu only when it
        // is shown.
        MainScript.OnClikedOnEmptyPlaceEvent += Close;
       
    }

    void OnDisable()
    {
        MainScript.OnClikedOnEmptyPlaceEvent -= Close;
    }

    private void OnInputFieldSortingOrderValueChanged(string newValue)
    {
        // Non-numbers such as a lone "-" are ignored. -3 is stored as 0 and the field is rewritten
        // to 0, which raises this handler once more with the same value.
        if (int.TryParse(newValue, out int intValue))
        {
            ElementBase selectedElement = MainScript.selectedElementForContextMenu.GetComponent<ElementBase>();
            selectedElement.SetSortingOrder(intValue < 0 ? 0 : intValue);
            inputFieldSortingOrder.text = selectedElement.SortingOrder.ToString();
        }
    }
    public void IncreaseSortingOrder()
    {
        if (MainScript.selectedElementForContextMenu != null)
        {
            ElementBase selectedElement = MainScript.selectedElementForContextMenu.GetComponent<ElementBase>();
            if (selectedElement != null)
            {
                // Only the menu's element changes, not the rest of the selection.
                selectedElement.IncreaseSortingOrder(1);
                inputFieldSortingOrder.text = selectedElement.SortingOrder.ToString();
            }
        }
    }
    public void DecreaseSortingOrder()
    {
        if (MainScript.selectedElementForContextMenu != null)
        {
            ElementBase selectedElement = MainScript.selectedElementForContextMenu.GetComponent<ElementBase>();
            if (selectedElement != null)
            {
                selectedElement.DecreaseSortingOrder(1);
                inputFieldSortingOrder.text = selectedElement.SortingOrder.ToString();
            }
        }
    }
    public void SetElementAllignToGrid(bool allignTogrid)
    {
        if (MainScript.selectedElements.Count > 0)
        {
            // Alignment goes to every selected element, skipping objects without an ElementBase.
            foreach (GameObject gameObject in MainScript.selectedElements)
            {
                ElementBase selectedElement = gameObject.GetComponent<ElementBase>();
                if (selectedElement != null)
                {
                    selectedElement.AllignToGrid = allignTogrid;
                }
            }
        }        
    }
    public void DeleteObject()
    {
        // With one selected object the menu's element is destroyed; with several, every selected
        // object is; with none, nothing happens. Destroy takes effect at the end of the frame.
        if (MainScript.selectedElements.Count == 1 && MainScript.selectedElementForContextMenu != null)
        {            
            Destroy(MainScript.selectedElementForContextMenu);
            MainScript.selectedElementForContextMenu = null;
        }
        if (MainScript.selectedElements.Count > 1)
        {
            foreach (GameObject gameObject in MainScript.selectedElements)
            {                
                Destroy(gameObject);
                MainScript.selectedElementForContextMenu = null;
            }
        }
    }
    public void Close()
    {        
        gameObject.SetActive(false);

        SaveLoadManager.SetSaveTimer(60, "ContextMenu >> Close"); // Izsauc saglabāšanu pēc 60 sek, klāt galējā pozīcija?
    }
    public void Open()
    {
        if (MainScript.selectedElementForContextMenu != null)
        {
            if (MainScript.selectedElementForContextMenu.tag == "Icon")
            {
                DebugText3.debug += "\n Open contextMenu ICON";
                btnIncSortingOrder.gameObject.SetActive(true);
                btnDecSortingOrder.gameObject.SetActive(true);
                toggleAllignToGrid.gameObject.SetActive(true);
                toggle0.gameObject.SetActive(true);
                // toggle0 is activated just above, so the default search, which skips inactive
                // objects, finds its label.
                toggle0.GetComponentInChildren<Text>().text = "Animated";
                textSortingOrder.gameObject.SetActive(true);
                inputFieldSortingOrder.gameObject.SetActive(true);

                Icon myIcon = MainScript.selectedElementForContextMenu.GetComponent<Icon>();
                if (myIcon != null)
                {
                    // Without notify: the listeners would write this element's values onto every
                    // selected element.
                    toggleAllignToGrid.SetIsOnWithoutNotify(myIcon.AllignToGrid);
                    toggle0.SetIsOnWithoutNotify(myIcon.Animated);
                    // Setting text raises onValueChanged, which re-applies this same sorting order
                    // to the element.
                    inputFieldSortingOrder.text = myIcon.SortingOrder.ToString();
                }
            }

            // Tags other than Icon and Gadget leave every control as it was.
            if (MainScript.selectedElementForContextMenu.tag == "Gadget")
            {
                DebugText3.debug += "\n Open contextMenu GADGET";
                Gadget myGadget = MainScript.selectedElementForContextMenu.GetComponent<Gadget>();

                btnIncSortingOrder.gameObject.SetActive(true);
                btnDecSortingOrder.gameObject.SetActive(true);
                toggleAllignToGrid.gameObject.SetActive(true);
                // The extra toggle stays hidden for gadgets unless the drone case below shows it.
                toggle0.gameObject.SetActive(false);
                textSortingOrder.gameObject.SetActive(true);
                inputFieldSortingOrder.gameObject.SetActive(true);

                toggleAllignToGrid.SetIsOnWithoutNotify(myGadget.AllignToGrid);
                inputFieldSortingOrder.text = myGadget.SortingOrder.ToString();

                if (myGadget.gadgetId == 1) // Drone
                {
                    toggle0.gameObject.SetActive(!toggleAllignToGrid.isOn);
                    // true includes inactive children, needed because toggle0 may be hidden at
                    // this point.
                    toggle0.GetComponentInChildren<Text>(true).text = "Flight Mode";
                    toggle0.SetIsOnWithoutNotify(myGadget.boolParamList[0]);
                }
            }
        }
    }
}

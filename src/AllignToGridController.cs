/*
 * Tracks the Shift and Control keys on a selected element and, whenever the resulting grid mode
 * changes, sends it to every ElementBase in the scene. While mode 1 is active, releasing the left
 * mouse button schedules a save 0.3 seconds later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AllignToGridController : ElementBaseController
{
    private int lastGridMode = -1;

    private void Start()
    {
        Validate();
    }

    private void Update()
    {
        UpdateElementGrid();


        // Only mode 1 (Control held on a selected element with grids on) leads to a save on mouse
        // release.
        if (lastGridMode > 0)
        {
            if (Input.GetMouseButtonUp(0))
            {
                SaveLoadManager.SetSaveTimer(0.3f, "AllignController.Update()");
            }
        }
    }


    private void Validate()
    {
        if (ConfigSaveData.Instance.gridsEnabled == true)
        {
            lastGridMode = -1;
        }
    }

    void UpdateElementGrid()
    {
        // Later checks override earlier ones: Control beats Shift, and disabled grids force -1
        // over both; with nothing held the mode is 0.
        int gridMode = 0;

        if ((selected == true) && (Input.GetKey(KeyCode.LeftShift)))
        {
            gridMode = -1;
        }

        //точка притяжения снизу
        if ((selected == true) && (Input.GetKey(KeyCode.LeftControl)))
        {
            gridMode = 1;
        }

        if (ConfigSaveData.Instance.gridsEnabled == false)
        {
            gridMode = -1;
        }

        // Sends only on change. Because lastGridMode starts at -1, the first frame with grids on
        // (mode 0) sends to all elements; with grids off nothing is sent.
        if (lastGridMode != gridMode)
        {
            lastGridMode = gridMode;

            ElementBase[] elements = GameObject.FindObjectsOfType<ElementBase>();

            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].SetGridMode(gridMode);
            }
        }
    }
}

/*
 * Static helpers for a Unity desktop app. It launches commands, URLs and files through the shell,
 * converts between screen and world coordinates using the main camera, and keeps the shared
 * selection list MainScript.selectedElements in step with each element's Selected flag. It also
 * snaps elements to a grid anchored at the camera's top-left corner, tests BoxCollider2D overlap,
 * loads gadget prefabs from asset bundles in a Gadgets folder beside the app, appends to a log
 * file and sets frame rates by power mode. The single-selection helpers clear every flag and the
 * list through DeSelectAllelements before adding the new object. The coordinate helpers read
 * Camera.main on each call, so a main camera must exist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Utils : MonoBehaviour
{
    /// <summary>
    /// Scratch value that ScreenCoordsToWorldSpaceCoords fills and returns. Vec2 is a struct, so
    /// each caller receives its own copy. Initialize creates it before the first scene loads.
    /// </summary>
    static Vec2 simpleVect2;

    /// <summary>
    /// Writes only when MainScript.DEBUG is true. The methods below that call Debug directly log
    /// regardless of that flag.
    /// </summary>
    public static void Log(string text)
    {
        if (MainScript.DEBUG) Debug.Log(text);
    }

    /// <summary>
    /// Unity runs this once, before the first scene is loaded.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        simpleVect2 = new Vec2(0, 0);
        Log("Utils >> Initialize()");

    }
    /// <summary>
    /// Tries three routes in order: a URL, then a path to an existing file, then a program followed
    /// by arguments. For example, notepad C:\a.txt starts notepad with argument C:\a.txt. A quoted
    /// "C:\Program Files\app.exe" -x starts that exe with -x. Any exception is caught and logged,
    /// so callers never see a launch failure.
    /// </summary>
    public static void ExecuteCommand(string command)
    {
        Debug.Log("Utils >>> ExecuteCommand >>> " + command);
        // A null, empty or whitespace command is only warned about and nothing is started.
        if (string.IsNullOrWhiteSpace(command))
        {
            Debug.LogWarning("Utils >>> ExecuteCommand() string.IsNullOrEmpty");
            return;
        }

        try
        {
            // Variables such as %APPDATA% are expanded first so the URL and file checks below see
            // the real text.
            string cmd = Environment.ExpandEnvironmentVariables(command);

            // The shell opens URLs with the system's default handler.
            if (cmd.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                cmd.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = cmd,
                    UseShellExecute = true
                });
                return;
            }

            // An existing file is opened as a whole even if its path contains spaces, so it is not
            // split at its first space below.
            if (File.Exists(cmd))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = cmd,
                    UseShellExecute = true
                });
                return;
            }

            string fileName;
            string arguments = "";

            // When the command starts with a quote, the text up to the next quote is the program
            // and the rest becomes its arguments.
            if (cmd.StartsWith("\""))
            {
                int closingQuoteIndex = cmd.IndexOf("\"", 1);
                fileName = cmd.Substring(1, closingQuoteIndex - 1);

                if (cmd.Length > closingQuoteIndex + 1)
                {
                    arguments = cmd.Substring(closingQuoteIndex + 1).Trim();
                }
            }
            else
            {
                // An index of 0, from a leading space, fails the > 0 test, so the whole string is
                // used as the program name.
                int spaceIndex = cmd.IndexOf(' ');
                if (spaceIndex > 0)
                {
                    fileName = cmd.Substring(0, spaceIndex);
                    arguments = cmd.Substring(spaceIndex + 1).Trim();
                }
                else
                {
                    fileName = cmd;
                }
            }

            // UseShellExecute lets the OS resolve a bare program name through the PATH and file
            // associations.
            Process.Start(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = true
            });
        }
        catch (Exception e)
        {
            Debug.LogError("ExecuteCommand error: " + command + "  " + e.Message);
        }
    }

    /// <summary>
    /// ScreenToWorldPoint treats z as distance from the camera. Passing the negated camera z places
    /// the point on the world plane z = 0 for a camera looking along +z.
    /// </summary>
    public static Vector3 ConvertScreenToWorldCoords(float x, float y)
    {
        return Camera.main.ScreenToWorldPoint(new Vector3(x, y, -Camera.main.transform.position.z));
    }


    /// <summary>
    /// Screen x 0 is the left edge. The same z-distance trick is used in all four edge helpers.
    /// </summary>
    public static float GetScreenLeftPosUI()
    {
        return Camera.main.ScreenToWorldPoint(new Vector3(0, 0, -Camera.main.transform.position.z)).x;

    }
    public static float GetScreenRightPosUI()
    {
        // Screen.width is the right edge in pixels.
        return Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, -Camera.main.transform.position.z)).x;

    }
    public static float GetScreenToptPosUI()
    {
        // Screen y grows upward, so Screen.height is the top edge.
        return Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, -Camera.main.transform.position.z)).y;

    }

    public static float GetScreenBottomtPosUI()
    {
        // Screen (0, 0) is bottom-left, so this shares its point with GetScreenLeftPosUI and only
        // takes y.
        return Camera.main.ScreenToWorldPoint(new Vector3(0, 0, -Camera.main.transform.position.z)).y;
    }
    /// <summary>
    /// Maps the mouse pointer onto the z = 0 plane in the same way as the edge helpers.
    /// </summary>
    public static Vector3 GetMousePosUI()
    {
        Vector3 mousePos = Input.mousePosition;
        mousePos.z = -Camera.main.transform.position.z;
        return Camera.main.ScreenToWorldPoint(mousePos);
    }

    public static Vector3 ConvertWorldToScreenSpace(Vector3 pos)
    {
        return Camera.main.WorldToScreenPoint(pos);
    }

    /// <summary>
    /// Width equals height times the pixel aspect. With orthographicSize 5 at 1920x1080, height is
    /// 10 and width is about 17.78.
    /// </summary>
    public static float GetOrthoCamWidth()
    {
        return GetOrthoCamHeight() * Camera.main.pixelWidth / Camera.main.pixelHeight;
    }

    public static float GetOrthoCamHeight()
    {
        // orthographicSize is half the visible height, hence the doubling.
        return Camera.main.orthographicSize * 2f;
    }

    /// <summary>
    /// Maps pixels linearly around the camera centre: pixel 0 gives -width/2 and pixelWidth gives
    /// +width/2. At 1920 px and width 17.78, x 960 gives 0. The camera's own position is not added
    /// to the result.
    /// </summary>
    public static Vec2 ScreenCoordsToWorldSpaceCoords(float screenX, float screenY)
    {
        simpleVect2.x = screenX * GetOrthoCamWidth() / Camera.main.pixelWidth - GetOrthoCamWidth() * 0.5f;
        simpleVect2.y = screenY * GetOrthoCamHeight() / Camera.main.pixelHeight - GetOrthoCamHeight() * 0.5f;
        return simpleVect2;
    }
    /// <summary>
    /// Replaces the list with every object tagged Icon and flags each one. Every tagged object must
    /// carry an Icon component.
    /// </summary>
    public static void SelectAllIcons()
    {
        GameObject[] icons = GameObject.FindGameObjectsWithTag("Icon");
        MainScript.selectedElements.Clear();
        MainScript.selectedElements.AddRange(icons);

        foreach (GameObject icon in MainScript.selectedElements)
        {
            icon.GetComponent<Icon>().Selected = true;
        }
    }

    /// <summary>
    /// Empties the shared list and clears Selected on every active ElementBase in the scene. The
    /// data argument only labels the debug text.
    /// </summary>
    public static void DeSelectAllelements(string data)
    {
        DebugText3.debug += "\nUtils >>> DeSelectAllIconsAndItems! >> " + data;

        MainScript.selectedElements.Clear(); 
        ElementBase[] allIcons = GameObject.FindObjectsByType<ElementBase>(FindObjectsSortMode.None);

        foreach (ElementBase icon in allIcons)
        {
            icon.Selected = false; 
        }
    }

    /// <summary>
    /// Makes selectedObject the sole selection. If it has no ElementBase, nothing is left selected.
    /// </summary>
    public static void SelectAndDeselectOthers(GameObject selectedObject)
    {
        Utils.DeSelectAllelements("Utils >> SelectAndDeselectOthers()");

        var selectable = selectedObject.GetComponent<ElementBase>();
        if (selectable != null)
        {
            selectable.Selected = true;
            MainScript.selectedElements.Add(selectedObject);
        }
    }
    /// <summary>
    /// Clicking an unselected element makes it the only selection. Clicking an already selected one
    /// keeps the whole group and calls CalculateOffset on each member, so every object in the list
    /// must have an ElementBase.
    /// </summary>
    public static void SelectElement(GameObject selectedObject)
    {
        var selectable = selectedObject.GetComponent<ElementBase>();
        if (selectable != null)
        {
            if (!selectable.Selected)
            {
                Utils.DeSelectAllelements("Utils() >> SelectElement()");

                selectable.Selected = true;
                selectable.CalculateOffset();
                MainScript.selectedElements.Add(selectedObject);
            }
            else
            {
                foreach (GameObject go in MainScript.selectedElements)
                {
                    go.GetComponent<ElementBase>().CalculateOffset();
                }
            }
        }
    }
    /// <summary>
    /// Same flow as SelectElement, but keyed on the Icon component; each listed object must have an
    /// Icon.
    /// </summary>
    public static void SelectIcon(GameObject selectedObject)
    {
        var selectable = selectedObject.GetComponent<Icon>();
        if (selectable != null)
        {
            if (!selectable.Selected)
            {
                Utils.DeSelectAllelements("Utils() >> SelectIcon()");

                selectable.Selected = true;
                selectable.CalculateOffset();
                MainScript.selectedElements.Add(selectedObject);
            }
            else
            {
                foreach (GameObject go in MainScript.selectedElements)
                {
                    go.GetComponent<Icon>().CalculateOffset();
                }
            }
        }
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so iterating the list while destroying
    /// does not change it. It is cleared afterwards.
    /// </summary>
    public static void DeleteSelectedIcons()
    {
        DebugText3.debug += "\n Utils >> DeleteSelectedIcons() " + MainScript.selectedElements.Count;

        foreach (GameObject icon in MainScript.selectedElements)
        {
            GameObject.Destroy(icon);
        }
        MainScript.selectedElements.Clear();
    }

    /// <summary>
    /// Returns the snapped position without moving the object. The grid starts at the camera's
    /// top-left corner with cells from ConfigSaveData. Example: camera at (0, 0), size 5, aspect
    /// 16/9 and 1x1 cells: an object at (0.3, 2.4) gets relativeX 9.19, index 9 and x 0.61, and
    /// relativeY 2.6, index 2 and y 2.5.
    /// </summary>
    public static Vector3 StickToGrid(GameObject targetObj)
    {
        float horSize = ConfigSaveData.Instance.horGridSize;
        float verSize = ConfigSaveData.Instance.verGridSize;
        // Read before the camera check, so targetObj must have an ElementBase even when no camera
        // exists.
        Vector2 halfIconSize = targetObj.GetComponent<ElementBase>().DefSize;
        Camera cam = Camera.main;
        if (cam == null) return targetObj.transform.position;

        float camHeight = cam.orthographicSize;
        // orthographicSize and this width are half-extents, so subtracting or adding one gives an
        // edge of the view.
        float camWidth = camHeight * cam.aspect;
        Vector3 camPos = cam.transform.position;
        // Kameras kreisā un augšējā mala pasaules koordinātēs
        float camLeftX = camPos.x - camWidth;
        float camTopY = camPos.y + camHeight;

        // Relatīvā pozīcija no kameras kreisās/augšējās malas
        float relativeX = targetObj.transform.position.x - camLeftX;
        float relativeY = camTopY - targetObj.transform.position.y;

        // Noteiktatie režģa šūnas indeksi
        float gridIndexX = Mathf.Floor(relativeX / horSize);
        // Floor keeps indices consistent for objects left of or above the view, which get negative
        // indices.
        float gridIndexY = Mathf.Floor(relativeY / verSize);

        // Režģa šūnu centri
        float snappedX = gridIndexX * horSize + camLeftX + horSize / 2f;
        float snappedY;

        // With verticalOffset, y hangs from the top of the cell, lowered by DefSize.y * 0.5 rather
        // than half a cell.
        if (ConfigSaveData.Instance.verticalOffset)
        {
            snappedY = camTopY - gridIndexY * verSize - halfIconSize.y * 0.5f;
        }
        else
        {
            snappedY = camTopY - gridIndexY * verSize - verSize / 2;
        }
        return new Vector3(snappedX, snappedY, targetObj.transform.position.z);
    }

    public static bool SelectedEmptySpace()
    {
        // True only when no collider and no UI object are under the cursor.
        return !MainScript.objColliderUnderCursor && MainScript.UI_object_under_cursor == null;
    }

    /// <summary>
    /// Stores the clicked element as MainScript.elementUnderPressedCursor, then applies the click
    /// rules of SelectElement(GameObject).
    /// </summary>
    public static void SelectElement()
    {
        if (MainScript.objColliderUnderCursor)
        {
            GameObject go = MainScript.objColliderUnderCursor.transform.gameObject;

            if (go.GetComponent<ElementBase>() != null)
            {
                MainScript.elementUnderPressedCursor = go;
                Utils.SelectElement(go);
            }
        }
    }
    /// <summary>
    /// A hit counts only when the selected collider reaches the other's bounds after they are
    /// shrunk by overlapThreshold of their size, half of it on each side. A threshold of 0.25 on a
    /// 100-wide box leaves a 75-wide core, the 0.8 a drop uses a 20-wide one. A small brush against
    /// the edge is allowed.
    /// </summary>
    public static bool IsOverlappingWithOtherElements(GameObject selectedObject, float overlapThreshold) // pagaidām izmanto ElementBase
    {
        // Without an object or a BoxCollider2D there is nothing to test, so no overlap is
        // reported.
        if (selectedObject == null) return false;

        BoxCollider2D selectedCollider = selectedObject.GetComponent<BoxCollider2D>();
        if (selectedCollider == null) return false;

        // Scans every active ElementBase and returns at the first qualifying hit.
        ElementBase[] allElements = GameObject.FindObjectsByType<ElementBase>(FindObjectsSortMode.None);
        foreach (ElementBase element in allElements)
        {
                // Skips the selected object itself so it never counts as overlapping.
                if (element == null || element.gameObject == selectedObject) continue;

                BoxCollider2D otherCollider = element.GetComponent<BoxCollider2D>();
                if (otherCollider == null) continue;

                // Iegūstam robežas
                Bounds otherBounds = otherCollider.bounds;

                // Samazinām vērtējamo telpu otra objekta robežās, lai redzētu, vai tur pārklājas. ja vairāk par X procentiem, nedrīkst atstāt.
                float insetX = otherBounds.size.x * overlapThreshold;
                float insetY = otherBounds.size.y * overlapThreshold;
                otherBounds.Expand(new Vector3(-insetX, -insetY, 0));

                // Pārbaudām, vai tas pārklājas ar selektēto objektu
                if (selectedCollider.bounds.Intersects(otherBounds))
                {
                    Debug.Log(String.Format("{0} pārklājas ar {1} (>{2:F1}% zonā)", selectedObject.name, element.name, overlapThreshold * 100f));
                    return true;
                }
        }

        return false;
    }
    /// <summary>
    /// Returns null if the file named gadgetData.gadgetName is missing from the Gadgets folder.
    /// Otherwise it instantiates the bundle's prefab and copies the saved fields into its Gadget
    /// component, which the prefab must have.
    /// </summary>
    public static GameObject CreateDesktopGadget(GadgetData gadgetData)
    {
        // GetGadgetDir ends with a slash, so plain concatenation yields a path inside that folder.
        string loadedFile = GetGadgetDir() + gadgetData.gadgetName;

        if (File.Exists(loadedFile) == false)  // pārbauda vai fails eksistē. 
        {
            Debug.Log("❌ Neizdevās ielādēt gadžetu: " + loadedFile);
            return null;
        }

        // A bundle with no assets yields null, and no gadget is made, as for a missing file.
        GameObject gadgetPrefab = GetGadgetPrefabFromBundle(loadedFile);
        if (gadgetPrefab == null) return null;
        // Placed at the saved x and y on the z = 0 plane with no rotation.
        GameObject gadget = GameObject.Instantiate(gadgetPrefab, new Vector3(gadgetData.x, gadgetData.y, 0f), Quaternion.identity);

        gadget.GetComponent<Gadget>().gadgetId = gadgetData.gadgetId;
        gadget.GetComponent<Gadget>().gadgetName = gadgetData.gadgetName;
        gadget.GetComponent<Gadget>().Shortcut = gadgetData.command;
        gadget.GetComponent<Gadget>().AllignToGrid = gadgetData.allignTogrid;
        gadget.GetComponent<Gadget>().SetSortingOrder(gadgetData.sortingOrder);
        gadget.GetComponent<Gadget>().UpdateScale(gadgetData.scale);

        gadget.GetComponent<Gadget>().boolParamCount = gadgetData.boolParamCnt;
        gadget.GetComponent<Gadget>().intParamCount = gadgetData.intParamCnt;

        gadget.GetComponent<Gadget>().boolParamList = gadgetData.boolParamList;
        gadget.GetComponent<Gadget>().intParamList = gadgetData.intParamList;

        return gadget;
    }
    /// <summary>
    /// Loads the first asset listed in the bundle as a GameObject. Unload(false) releases the
    /// bundle but keeps assets already loaded, so the returned prefab stays usable for Instantiate.
    /// </summary>
    public static GameObject GetGadgetPrefabFromBundle(string gadgetFile)
    {
        AssetBundle loadedBundle = AssetBundle.LoadFromFile(gadgetFile);

        string[] assetName = loadedBundle.GetAllAssetNames();
        if (assetName.Length == 0)
        {
            Debug.LogError("❌ Bundle fails ir tukšs!: " + gadgetFile);
            loadedBundle.Unload(false);
            return null;
        }
        GameObject gadget = loadedBundle.LoadAsset<GameObject>(assetName[0]);

        loadedBundle.Unload(false);
        return gadget;
    }

    /// <summary>
    /// Finds the gadget with the highest SortingOrder and adds the count of its SpriteRenderers,
    /// which includes one on the gadget itself. Example: order 10 with 3 renderers gives 13. With
    /// no gadgets it returns 0.
    /// </summary>
    public static int GetLargestSortingOrderForGadget()
    {
        var gadgets = UnityEngine.Object.FindObjectsByType<Gadget>(FindObjectsSortMode.None);
        Gadget lastGadget = gadgets.OrderByDescending(g => g.SortingOrder).FirstOrDefault();
        if (lastGadget != null)
        {
            int childCount = lastGadget.transform.GetComponentsInChildren<SpriteRenderer>().Length;
            return lastGadget.SortingOrder + childCount;
        }
        return 0;
    }

    /// <summary>
    /// In the editor the base is the working directory. In a build it is the folder that contains
    /// the data folder.
    /// </summary>
    public static string GetIconDir()
    {
        string path = "";

        if (Application.isEditor)
        {
            path = Environment.CurrentDirectory + "/Icons/"; // Unity Editor
        }
        if (!Application.isEditor)
        {
            path = Path.GetDirectoryName(Application.dataPath) + "/Icons/"; // Būvēts .exe
        }
        return path;
    }

    /// <summary>
    /// Resolves the base folder the same way as GetIconDir, but for Gadgets.
    /// </summary>
    public static string GetGadgetDir()
    {
        string path = "";

        if (Application.isEditor)
        {
            path = Environment.CurrentDirectory + "/Gadgets/"; // Unity Editor
        }
        if (!Application.isEditor)
        {
            path = Path.GetDirectoryName(Application.dataPath) + "/Gadgets/"; // Būvēts .exe
        }
        return path;
    }
    /// <summary>
    /// Appends to log.txt in the same base folder as the Icons and Gadgets paths. Each entry gets a
    /// timestamp and an extra blank line. Write failures only reach Log, so they show only when
    /// MainScript.DEBUG is on.
    /// </summary>
    public static void LogToFile(string text)
    {
        string path = "";

        if (!Application.isEditor) //built .exe
        {
            path = Path.GetDirectoryName(Application.dataPath);
        }

        if (Application.isEditor)
        {
            path = Environment.CurrentDirectory;
        }

        try
        {
            using (StreamWriter writer = File.AppendText(path + "/log.txt"))
            {
                writer.WriteLine(text + " | " + DateTime.Now.ToString() + "\r\n");
            }
        }
        catch (Exception e)
        {
            Log("LogToFile  error " + e);
        }
    }
    public static void SetFPS60()
    {
        Application.targetFrameRate = 60;
        DebugText3.debug += "\n SetFPS60";
    }
    public static void SetFPS1()
    {
        // Caps rendering at one frame per second.
        Application.targetFrameRate = 1;
        DebugText3.debug += "\n SetFPS1";
    }

    /// <summary>
    /// Power modes 0, 1 and 2 give 15, 25 and 30 FPS. Any other value leaves the current rate
    /// unchanged. The debug text records the rate before the change.
    /// </summary>
    public static void SetMinFPSByPowerMode()
    {
        DebugText3.debug += "\n SetMinFPSByPowerMode " + Application.targetFrameRate;
        switch (ConfigSaveData.Instance.powerMode)
        {
            case 0:
                Application.targetFrameRate = 15;
                break;
            case 1:
                Application.targetFrameRate = 25;
                break;
            case 2:
                Application.targetFrameRate = 30;
                break;
        }
    }
    /// <summary>
    /// Modes 0, 1 and 2 give 25, 45 and 60 FPS. These match the values returned by
    /// GetMaxFPSByPowerMode.
    /// </summary>
    public static void SetMaxFPSByPowerMode()
    {
        DebugText3.debug += "\n SetMaxFPSByPowerMode " + Application.targetFrameRate;
        switch (ConfigSaveData.Instance.powerMode)
        {
            case 0:
                Application.targetFrameRate = 25;
                break;
            case 1:
                Application.targetFrameRate = 45;
                break;
            case 2:
                Application.targetFrameRate = 60;
                break;
        }
    }
    public static int GetMaxFPSByPowerMode()
    {
        switch (ConfigSaveData.Instance.powerMode)
        {
            case 0:
                return 25; 
            case 1:
                return 45; 
            case 2:
                return 60;  
        }
        // Any power mode other than 0 to 2 yields 1.
        return 1;
    }
    /// <summary>
    /// Depth-first search that returns the first descendant with that exact name. The parent itself
    /// is never compared, and null means no match.
    /// </summary>
    public static GameObject FindChildRecursive(GameObject parent, string name)
    {
        foreach (Transform child in parent.transform)
        {
            if (child.name == name)
                return child.gameObject;

            GameObject found = FindChildRecursive(child.gameObject, name);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// Taskbar thickness as a fraction of the display's pixel height, scaled to the window height.
    /// Example: 40 of 1080 is about 0.037, which gives about 26.7 in a 720-pixel window.
    /// </summary>
    public static float GetTaskbarHeigtInScreenSpace()
    {
        int taskbarThickness = TaskbarUtility.GetTaskbarThickness();
        int screenRealHeight = Screen.currentResolution.height;
        float pctOfHeigh = (float)taskbarThickness / screenRealHeight;
        return Screen.height * pctOfHeigh;
    }
    /// <summary>
    /// Applies the same fraction to the orthographic view height. Orthographic size 5 gives about
    /// 10 × 0.037 = 0.37 world units.
    /// </summary>
    public static float GetTaskbarHeightInWorldSpace()
    {
        float taskbarThickness = TaskbarUtility.GetTaskbarThickness();
        float screenRealHeight = Screen.currentResolution.height;
        float pctOfHeight = taskbarThickness / screenRealHeight;
        return Camera.main.orthographicSize * 2f * pctOfHeight;
    }

    /// <summary>
    /// A plain pair of floats with value semantics, so copies do not share changes.
    /// </summary>
    public struct Vec2
    {
        public float x, y;
        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}

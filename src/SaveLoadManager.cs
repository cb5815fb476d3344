/*
 * Saves and loads two binary files: a config file in the saves folder and a desktop file (.dsf)
 * holding icon and gadget records. On startup it loads the config first, because the config holds
 * the desktop path, then loads the desktop and raises OnSaveFileLoaded. Saving first gathers the
 * live scene objects by tag into the IconSaveData and GadgetSaveData singletons and then writes
 * those singletons in a fixed field order. Loading reads the fields in that same order into fresh
 * singletons. Writes can happen immediately, after a delay set by the shared timer, on quit, or
 * through a file dialog.
 */
using UnityEngine;
using System.IO;
using System;
using SimpleFileBrowser;

public class SaveLoadManager : MonoBehaviour
{
    /// <summary>
    /// The desktop version is written at the head of each .dsf. When loading, a version of exactly
    /// 2 means each gadget record carries a name. The config version controls which trailing fields
    /// LoadConfig reads.
    /// </summary>
    static int DESKTOP_FILE_VERSION = 2;
    static int CONFIG_FILE_VERSION = 3;
    static string CONFIG_FILENAME = "config.dat";





    /// <summary>
    /// In a build, saves go to a Saves folder next to the folder that holds Application.dataPath.
    /// </summary>
    static string exePath = Path.GetDirectoryName(Application.dataPath);
    static string savesDir = exePath + "/Saves/";


    /// <summary>
    /// In the editor, saves go to a Saves folder under the process working directory.
    /// </summary>
    static string savesDirEditor = Environment.CurrentDirectory + "/Saves/";


    /// <summary>
    /// OnSaveFileLoaded is raised only from Start. Loading through the dialog raises
    /// OnLoadSceneFromDialog instead. OnDefSaveFileChanged is raised whenever defSaveFile is
    /// reassigned here.
    /// </summary>
    public static System.Action OnSaveFileLoaded;
    public static System.Action OnLoadSceneFromDialog;
    public static System.Action OnDefSaveFileChanged;


    public float saveTimeInterval = 60;

    /// <summary>
    /// The timer is static, so every caller of SetSaveTimer shares one pending save.
    /// </summary>
    static float saveTimer = 0;
    static bool saveTimerEnabled = false;

    /// <summary>
    /// The event is raised after both loads, so handlers see the new singletons. If no desktop file
    /// exists, the event still fires with whatever GadgetSaveData already holds.
    /// </summary>
    void Start()
    {
        LoadConfig();
        LoadDesktop(ConfigSaveData.Instance.defSaveFile);
        OnSaveFileLoaded?.Invoke();
    }

    /// <summary>
    /// The timer is disabled before SaveAll, so a SetSaveTimer call after this frame starts a new
    /// countdown.
    /// </summary>
    void Update()
    {
        if (saveTimerEnabled == true)
        {
            saveTimer -= Time.deltaTime;

            if (saveTimer <= 0)
            {
                DebugText3.debug += "\n Auto Save";
                saveTimerEnabled = false;
                SaveAll();
            }
        }
    }

    /// <summary>
    /// Saves on quit whether or not a timed save is pending.
    /// </summary>
    void OnApplicationQuit()
    {
        SaveAll();
    }


    /// <summary>
    /// Debounce: the first call sets the delay, and later calls are ignored until the save fires.
    /// Example: a slider asks for 3 s and a toggle asks for 0.6 s within that window; the save
    /// still happens when the 3 s run out.
    /// </summary>
    public static void SetSaveTimer(float time, string info)
    {
        if (!saveTimerEnabled)
        {
            saveTimer = time;
            saveTimerEnabled = true;

            DebugText3.debug += "\n SaveLoadManager >> saveTimer = " + time +"  "+info;
        }
    }


    /// <summary>
    /// SaveDesktop() writes the config again after the desktop, so the config file is written twice
    /// per SaveAll.
    /// </summary>
    private void SaveAll()
    {
        SaveConfig("SaveLoadManager.SaveAll() ");
        SaveDesktop();
    }

    



    /// <summary>
    /// The folder is created so the dialog can open in it.
    /// </summary>
    public static void SaveDesktopWithDialog()
    {
        if (!Directory.Exists(GetSaveDir()))
        {
            Directory.CreateDirectory(GetSaveDir());
        }

        FileBrowser.SetFilters(true, new FileBrowser.Filter("DSF Files", ".dsf"));

        FileBrowser.SetDefaultFilter(".dsf");

        // Only the first chosen path is used; cancelling only logs.
        FileBrowser.ShowSaveDialog(
            (string[] paths) => OnSaveConfirm(paths[0]),
            () => Debug.Log("Saglabāšana atcelta."),
            FileBrowser.PickMode.Files, false, GetSaveDir(), "MyDesktop.dsf", "Save Desktop", "Save");
    }

    /// <summary>
    /// Example: "C:/x/Home" becomes "C:/x/Home.dsf". The path becomes the default before writing,
    /// so later timed saves go to the same file.
    /// </summary>
    private static void OnSaveConfirm(string path)
    {
        if (!path.EndsWith(".dsf"))
        {
            path += ".dsf";
        }

        ConfigSaveData.Instance.defSaveFile = path;
        OnDefSaveFileChanged?.Invoke();


        SaveDesktop(path);
    }

    //Auto Save
    public static void SaveDesktop()
    {
        // The desktop is written first so that a default path chosen inside SaveDesktop(string) is
        // in the config saved after it.
        SaveDesktop(ConfigSaveData.Instance.defSaveFile);
        SaveConfig("SaveLoadManager >> SaveDesktop()");
    }




    /// <summary>
    /// Refreshes the singletons from the scene first, so the file reflects the current scene rather
    /// than what was last loaded.
    /// </summary>
    public static void SaveDesktop(string filePath)
    {
        CollectIconData();
        CollectGadgetData();

        DebugText3.debug = DebugText3.debug + "\n========================";
        DebugText3.debug = DebugText3.debug + "\nSaveDesktop";
        DebugText3.debug = DebugText3.debug + "\n========================";

        // A blank path falls back to MyDesktopShelf.dsf in the saves folder, and that path becomes
        // the default.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            filePath = GetSaveDir() + "MyDesktopShelf.dsf";

            ConfigSaveData.Instance.defSaveFile = filePath;
            OnDefSaveFileChanged?.Invoke();
        }






        IconSaveData saveData = IconSaveData.Instance;

        DebugText3.debug = DebugText3.debug + "\nIconSaveData.Count..." + saveData.iconsList.Count;



        // FileMode.Create overwrites any existing file. The layout is: version, icon count, icon
        // records, gadget count, gadget records. LoadDesktop reads the file back in exactly this
        // order, so any new field has to be added in both places.
        using (BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create)))
        {

            writer.Write(DESKTOP_FILE_VERSION);
            writer.Write(saveData.iconsList.Count);

            foreach (IconData itemData in saveData.iconsList)
            {
                writer.Write(itemData.x);
                writer.Write(itemData.y);
                writer.Write(itemData.scale);
                writer.Write(itemData.sortingOrder);
                writer.Write(itemData.allignTogrid);
                writer.Write(itemData.command);
                // BinaryWriter.Write(string) throws on null, so a missing texture name is stored
                // as an empty string.
                writer.Write(itemData.texture ?? "");
                writer.Write(itemData.animated);

                DebugText3.debug = DebugText3.debug + "\nitemData.x " + itemData.x;
                DebugText3.debug = DebugText3.debug + "\nitemData.y " + itemData.y;
                DebugText3.debug = DebugText3.debug + "\nitemData.scale " + itemData.scale;
                DebugText3.debug = DebugText3.debug + "\nitemData.sortingOrder " + itemData.sortingOrder;
                DebugText3.debug = DebugText3.debug + "\nitemData.allignTogrid " + itemData.allignTogrid;
                DebugText3.debug = DebugText3.debug + "\nitemData.command " + itemData.command;
                DebugText3.debug = DebugText3.debug + "\nitemData.texture " + itemData.texture;
                DebugText3.debug = DebugText3.debug + "\nitemData.animated " + itemData.animated;
                DebugText3.debug = DebugText3.debug + "\n========================";
            }

            GadgetSaveData gadgetData = GadgetSaveData.Instance;

            DebugText3.debug = DebugText3.debug + "\n gadgetData.gadgetsList.Count..." + gadgetData.gadgetsList.Count;

            writer.Write(gadgetData.gadgetsList.Count);

            foreach (GadgetData gadget in gadgetData.gadgetsList)
            {
                writer.Write(gadget.x);
                writer.Write(gadget.y);
                writer.Write(gadget.gadgetId);
                writer.Write(gadget.gadgetName);
                writer.Write(gadget.scale);
                writer.Write(gadget.sortingOrder);
                writer.Write(gadget.allignTogrid);
                writer.Write(gadget.command);


                // Both counts come before the lists so that the reader can size its arrays. The
                // loops write exactly count entries from each list.
                writer.Write(gadget.boolParamCnt);
                writer.Write(gadget.intParamCnt);


                for (int i = 0; i < gadget.boolParamCnt; i++)
                {
                    writer.Write(gadget.boolParamList[i]);
                }

                for (int i = 0; i < gadget.intParamCnt; i++)
                {
                    writer.Write(gadget.intParamList[i]);
                }


                DebugText3.debug = DebugText3.debug + "\nitemData.x " + gadget.x;
                DebugText3.debug = DebugText3.debug + "\nitemData.y " + gadget.y;
                DebugText3.debug = DebugText3.debug + "\nitemData.gadgetId " + gadget.gadgetId;
                DebugText3.debug = DebugText3.debug + "\nitemData.name " + gadget.gadgetName;
                DebugText3.debug = DebugText3.debug + "\nitemData.scale " + gadget.scale;
                DebugText3.debug = DebugText3.debug + "\nitemData.sortingOrder " + gadget.sortingOrder;
                DebugText3.debug = DebugText3.debug + "\nitemData.allignTogrid " + gadget.allignTogrid;
                DebugText3.debug = DebugText3.debug + "\nitemData.command " + gadget.command;
                DebugText3.debug = DebugText3.debug + "\nitemData.paramCnt " + gadget.boolParamCnt;
                DebugText3.debug = DebugText3.debug + "\nitemData.intParamCnt " + gadget.intParamCnt;

                for (int i = 0; i < gadget.boolParamCnt; i++)
                {
                    DebugText3.debug = DebugText3.debug + "\ngadget.paramList[" + i + "] " + gadget.boolParamList[i];
                }

                for (int i = 0; i < gadget.intParamCnt; i++)
                {
                    DebugText3.debug = DebugText3.debug + "\ngadget.intParamCnt[" + i + "] " + gadget.intParamList[i];
                }

                DebugText3.debug = DebugText3.debug + "\n========================";
            }
        }

        Debug.Log("Icons saved to " + ConfigSaveData.Instance.defSaveFile);
    }




    /// <summary>
    /// Rewrites the whole config file each time. The field order must match LoadConfig, and any new
    /// field goes at the end with a higher CONFIG_FILE_VERSION.
    /// </summary>
    public static void SaveConfig(string callID)
    {
        ConfigSaveData config = ConfigSaveData.Instance;

        if (!Directory.Exists(GetSaveDir()))
        {
            Directory.CreateDirectory(GetSaveDir());
        }

        using (BinaryWriter writer = new BinaryWriter(File.Open(GetSaveDir() + CONFIG_FILENAME, FileMode.Create)))
        {
            writer.Write(CONFIG_FILE_VERSION);
            writer.Write(config.horGridSize);
            writer.Write(config.verGridSize);
            writer.Write(config.autoStart);
            writer.Write(config.doubleClick);
            writer.Write(config.defSaveFile);
            writer.Write(config.firstLaunch);
            writer.Write(config.settingsBtn);
            writer.Write(config.verticalOffset);
            writer.Write(config.powerMode);
            writer.Write(config.gridsEnabled);
            writer.Write(config.tintSelectedElement);


            DebugText3.debug = DebugText3.debug + "\n ========== SaveConfig ===========";
            DebugText3.debug = DebugText3.debug + "\n verGridSize " + ConfigSaveData.Instance.horGridSize;
            DebugText3.debug = DebugText3.debug + "\n verGridSize " + ConfigSaveData.Instance.verGridSize;
        }

        Debug.Log("SaveConfig " + callID);
        Debug.Log("Config saved to " + GetSaveDir());
    }


    /// <summary>
    /// Reloads from the path currently stored in the config.
    /// </summary>
    public static void LoadDesktop()
    {
        LoadDesktop(ConfigSaveData.Instance.defSaveFile);
    }

    /// <summary>
    /// If the file is missing, it returns without touching either singleton, so the previous data
    /// stays.
    /// </summary>
    public static void LoadDesktop(string filePath)
    {

        if (!File.Exists(filePath))
        {
            Debug.LogWarning("Icon save file not found. Using default settings.");
            return;
        }

        DebugText3.debug = DebugText3.debug + "\nLoadDesktop... " + filePath;


        using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
        {
            int version = reader.ReadInt32();
            int iconCount = reader.ReadInt32();

            DebugText3.debug = DebugText3.debug + "\niconCount  " + iconCount;

            // Records are built into a fresh instance and swapped in only after all icons are
            // read. The icon swap happens before the gadget section is read, so an error in that
            // section leaves the new icons with the old gadgets.
            IconSaveData saveData = IconSaveData.CreateNew();

            for (int i = 0; i < iconCount; i++)
            {
                IconData itemData = new IconData();
                itemData.x = reader.ReadSingle();
                itemData.y = reader.ReadSingle();
                itemData.scale = reader.ReadSingle();
                itemData.sortingOrder = reader.ReadInt32();
                itemData.allignTogrid = reader.ReadBoolean();
                itemData.command = reader.ReadString();
                itemData.texture = reader.ReadString();
                itemData.animated = reader.ReadBoolean();

                saveData.iconsList.Add(itemData);

                DebugText3.debug = DebugText3.debug + "\n========================";
                DebugText3.debug = DebugText3.debug + "\nLoad Icons... ";
                DebugText3.debug = DebugText3.debug + "\nitemData.x " + itemData.x;
                DebugText3.debug = DebugText3.debug + "\nitemData.y " + itemData.y;
                DebugText3.debug = DebugText3.debug + "\nitemData.scale " + itemData.scale;
                DebugText3.debug = DebugText3.debug + "\nitemData.sortingOrder " + itemData.sortingOrder;
                DebugText3.debug = DebugText3.debug + "\nitemData.allignTogrid " + itemData.allignTogrid;
                DebugText3.debug = DebugText3.debug + "\nitemData.command " + itemData.command;
                DebugText3.debug = DebugText3.debug + "\nitemData.texture " + itemData.texture;
                DebugText3.debug = DebugText3.debug + "\nitemData.animated " + itemData.animated;
                DebugText3.debug = DebugText3.debug + "\n========================";
            }


            IconSaveData.SetInstance(saveData);



            int gadgetCount = reader.ReadInt32();

            DebugText3.debug = DebugText3.debug + "\ngadgetCount  " + gadgetCount;


            GadgetSaveData gadgetsData = GadgetSaveData.CreateNew();

            for (int i = 0; i < gadgetCount; i++)
            {
                GadgetData gadget = new GadgetData();
                gadget.x = reader.ReadSingle();
                gadget.y = reader.ReadSingle();
                gadget.gadgetId = reader.ReadInt32();

                // Only version 2 files hold a gadget name. Records from any other version skip the
                // read, and gadgetName keeps the GadgetData default.
                if (version == 2)
                {
                    gadget.gadgetName = reader.ReadString();
                }


                gadget.scale = reader.ReadSingle();
                gadget.sortingOrder = reader.ReadInt32();
                gadget.allignTogrid = reader.ReadBoolean();
                gadget.command = reader.ReadString();
                gadget.boolParamCnt = reader.ReadInt32();
                gadget.intParamCnt = reader.ReadInt32();

                // Arrays are sized from the stored counts; a count of 0 gives an empty array
                // rather than null.
                gadget.boolParamList = new bool[gadget.boolParamCnt];


                for (int b = 0; b < gadget.boolParamCnt; b++)
                {
                    gadget.boolParamList[b] = reader.ReadBoolean();
                }

                gadget.intParamList = new int[gadget.intParamCnt];

                for (int b = 0; b < gadget.intParamCnt; b++)
                {
                    gadget.intParamList[b] = reader.ReadInt32();
                }


                gadgetsData.gadgetsList.Add(gadget);

                DebugText3.debug = DebugText3.debug + "\n========================";
                DebugText3.debug = DebugText3.debug + "\nLoad Gadgets... ";
                DebugText3.debug = DebugText3.debug + "\nitemData.x " + gadget.x;
                DebugText3.debug = DebugText3.debug + "\nitemData.y " + gadget.y;
                DebugText3.debug = DebugText3.debug + "\nitemData.gadgetId " + gadget.gadgetId;
                DebugText3.debug = DebugText3.debug + "\nitemData.scale " + gadget.scale;
                DebugText3.debug = DebugText3.debug + "\nitemData.sortingOrder " + gadget.sortingOrder;
                DebugText3.debug = DebugText3.debug + "\nitemData.allignTogrid " + gadget.allignTogrid;
                DebugText3.debug = DebugText3.debug + "\nitemData.command " + gadget.command;

                DebugText3.debug = DebugText3.debug + "\nitemData.boolParamCnt " + gadget.boolParamCnt;
                DebugText3.debug = DebugText3.debug + "\nitemData.intParamCnt " + gadget.intParamCnt;

                for (int b = 0; b < gadget.boolParamCnt; b++)
                {
                    DebugText3.debug = DebugText3.debug + "\nitemData.boolParamList[" + b + "] " + gadget.boolParamList[b];
                }

                for (int b = 0; b < gadget.intParamCnt; b++)
                {
                    DebugText3.debug = DebugText3.debug + "\nitemData.intParamList[" + b + "] " + gadget.intParamList[b];
                }

                DebugText3.debug = DebugText3.debug + "\n========================";
            }

            GadgetSaveData.SetInstance(gadgetsData);
        }

    }


    /// <summary>
    /// Opens in the saves folder. The selected file is handled by OnFileSelected.
    /// </summary>
    public static void LoadDesktopWithDialog()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("DSF Files", ".dsf"));
        FileBrowser.SetDefaultFilter(".dsf");

        FileBrowser.ShowLoadDialog(
            (string[] paths) => OnFileSelected(paths[0]),
            () => Debug.Log("Faila izvēle atcelta."),
            FileBrowser.PickMode.Files, false, GetSaveDir(), "Chose DSF file", "Open", "Open");
    }



    /// <summary>
    /// The file is loaded before it becomes the default path, so listeners of both events see the
    /// new data. Note that a path whose file is missing still becomes the default.
    /// </summary>
    static void OnFileSelected(string path)
    {
        LoadDesktop(path);

        ConfigSaveData.Instance.defSaveFile = path;

        OnLoadSceneFromDialog?.Invoke();
        OnDefSaveFileChanged?.Invoke();
    }



    /// <summary>
    /// If no config file exists, it returns and leaves ConfigSaveData.Instance as it is.
    /// </summary>
    public static void LoadConfig()
    {
        if (!File.Exists(GetSaveDir() + CONFIG_FILENAME))
        {
            Debug.LogWarning("Config file not found. Using default settings.");
            return;
        }

        ConfigSaveData config = ConfigSaveData.CreateNew();

        using (BinaryReader reader = new BinaryReader(File.Open(GetSaveDir() + CONFIG_FILENAME, FileMode.Open)))
        {
            int version = reader.ReadInt32();
            config.horGridSize = reader.ReadSingle();
            config.verGridSize = reader.ReadSingle();
            config.autoStart = reader.ReadBoolean();
            config.doubleClick = reader.ReadBoolean();
            config.defSaveFile = reader.ReadString();
            config.firstLaunch = reader.ReadBoolean();
            config.settingsBtn = reader.ReadBoolean();
            config.verticalOffset = reader.ReadBoolean();
            config.powerMode = reader.ReadInt32();
            // Fields are read according to the file's version. Example: a version 2 file reads
            // gridsEnabled, but tintSelectedElement keeps the value that CreateNew gave it.
            if(version >= 2)
            {
                config.gridsEnabled = reader.ReadBoolean();
            }
            if(version >= 3){
                config.tintSelectedElement = reader.ReadBoolean();
            }

            DebugText3.debug = DebugText3.debug + "\n ========== LoadConfig ===========";
            DebugText3.debug = DebugText3.debug + "\n horGridSize " + config.horGridSize;
            DebugText3.debug = DebugText3.debug + "\n verGridSize " + config.verGridSize;
        }

        // The new config replaces the instance only after every field has been read, so a read
        // that throws leaves the old config in place.
        ConfigSaveData.SetInstance(config);
    }






    #region Utility

    /// <summary>
    /// Clears the list and refills it from every object tagged "Icon", so removed icons drop out of
    /// the next save.
    /// </summary>
    static void CollectIconData()
    {
        Debug.Log("CollectIconData");

        GameObject[] itemArray = GameObject.FindGameObjectsWithTag("Icon");

        IconSaveData.Instance.iconsList.Clear();
        foreach (var item in itemArray)
        {
            IconData saveItem = new IconData();

            saveItem.x = item.transform.position.x;
            saveItem.y = item.transform.position.y;
            // Only the x scale is stored; the loader applies it to both axes.
            saveItem.scale = item.transform.localScale.x;
            saveItem.sortingOrder = item.GetComponent<ElementBase>().SortingOrder;
            saveItem.allignTogrid = item.GetComponent<ElementBase>().AllignToGrid;
            saveItem.command = item.GetComponent<Icon>().Shortcut;
            // Stores the texture's name, not the image itself.
            saveItem.texture = item.GetComponent<SpriteRenderer>().sprite.texture.name;
            saveItem.animated = item.GetComponent<Icon>().Animated;

            IconSaveData.Instance.iconsList.Add(saveItem);
        }
    }

    /// <summary>
    /// Same approach for objects tagged "Gadget"; the parameter counts and lists come straight from
    /// each Gadget component.
    /// </summary>
    static void CollectGadgetData()
    {
        Debug.Log("CollectGadgetData");

        GameObject[] itemArray = GameObject.FindGameObjectsWithTag("Gadget");

        GadgetSaveData.Instance.gadgetsList.Clear();
        foreach (var item in itemArray)
        {
            GadgetData saveItem = new GadgetData();

            saveItem.x = item.transform.position.x;
            saveItem.y = item.transform.position.y;
            saveItem.gadgetId = item.GetComponent<Gadget>().gadgetId;
            saveItem.gadgetName = item.GetComponent<Gadget>().gadgetName;
            saveItem.scale = item.transform.localScale.x;
            saveItem.sortingOrder = item.GetComponent<ElementBase>().SortingOrder;
            saveItem.allignTogrid = item.GetComponent<ElementBase>().AllignToGrid;
            saveItem.command = item.GetComponent<Gadget>().Shortcut;

            saveItem.boolParamCnt = item.GetComponent<Gadget>().boolParamCount;
            saveItem.intParamCnt = item.GetComponent<Gadget>().intParamCount;

            saveItem.boolParamList = item.GetComponent<Gadget>().boolParamList;
            saveItem.intParamList = item.GetComponent<Gadget>().intParamList;

            GadgetSaveData.Instance.gadgetsList.Add(saveItem);
        }
    }

    /// <summary>
    /// Picks the editor folder or the build folder; both paths end with "/Saves/", so file names
    /// can be appended directly.
    /// </summary>
    static string GetSaveDir()
    {
        string dir = "";

        if (Application.isEditor)
        {
            dir = savesDirEditor;
        }

        if (!Application.isEditor)
        {
            dir = savesDir;
        }

        return dir;
    }

    #endregion
}







/*
 DESKTOP
 2 ==> with gadget.gadgetName
 
 CONFIG
 1 ==> 
 2 ==> gridEnabled
 3 ==> tintSelectedElement
 */

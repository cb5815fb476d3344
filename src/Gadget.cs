using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazy singleton holding saved gadgets; SetInstance replaces it wholesale, for example after
/// loading.
/// </summary>
[System.Serializable]
public class GadgetSaveData
{
    private static GadgetSaveData instance;

    public List<GadgetData> gadgetsList = new List<GadgetData>();

    private GadgetSaveData() { }
    public static GadgetSaveData Instance {
	get {
	    	if (instance == null) {
	    	    instance = new GadgetSaveData();
	    	}
	    	return instance;
	}
    }
    internal static GadgetSaveData CreateNew() {
	return new GadgetSaveData();
    }
    internal static void SetInstance(GadgetSaveData data) {
	instance = data;
    }
}

[System.Serializable]
public class GadgetData
{
    public float x;
    public float y;
    public int gadgetId;
    public string gadgetName = "";
    public float scale;
    public int sortingOrder;
    public bool allignTogrid = true;
    public string command = "";

    public int boolParamCnt;
    public int intParamCnt;
    public bool[] boolParamList = new bool[0];
    public int[] intParamList = new int[0];
}

/// <summary>
/// Base of the desktop gadgets (Cat, Ghost). The id and name identify the gadget's bundle; the
/// parameter lists hold the gadget's own settings that are saved with the desktop.
/// </summary>
public class Gadget : ElementBase
{
    public int gadgetId;
    public string gadgetName = "";

    public int boolParamCount;
    public int intParamCount;
    public bool[] boolParamList = new bool[0];
    public int[] intParamList = new int[0];

    public float guiUpdateTime = 0.2f;
}

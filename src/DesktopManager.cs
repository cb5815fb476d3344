/*
 * Builds scene objects from the gadget records that SaveLoadManager has loaded. When the load
 * event fires, each GadgetData becomes a prefab instance with its position, scale, sorting, grid
 * flag, identity and parameters copied over, and is then registered with DesktopGadgets. Icons are
 * not created here.
 */
using UnityEngine;
using WEACore;   
    
public class DesktopManager : MonoBehaviour
{
    [SerializeField] GameObject ObjectPrefab;

    void Start()
    {
        // The handler has to be attached before SaveLoadManager.Start raises OnSaveFileLoaded, or
        // that load is missed.
        SaveLoadManager.OnSaveFileLoaded += OnSaveFileLoaded;
    }

    void OnSaveFileLoaded()
    {
        Debug.Log("-------> DesktopManager OnSaveFileLoaded()");


        GadgetSaveData gadgetData = GadgetSaveData.Instance;

        foreach (GadgetData gadget in gadgetData.gadgetsList)
        {
            GameObject instance = Instantiate(ObjectPrefab, new Vector3(gadget.x, gadget.y, 0), Quaternion.identity);
            // The single saved scale is applied to both x and y.
            instance.transform.localScale = new Vector2(gadget.scale, gadget.scale);
            instance.GetComponent<ElementBase>().SortingOrder = gadget.sortingOrder;
            instance.GetComponent<ElementBase>().AllignToGrid = gadget.allignTogrid;

            instance.GetComponent<Gadget>().boolParamCount = gadget.boolParamCnt;
            instance.GetComponent<Gadget>().intParamCount = gadget.intParamCnt;
            

            // With a count of 0 the prefab's own list stays in place.
            if(gadget.boolParamCnt > 0)
            {
                instance.GetComponent<Gadget>().boolParamList = gadget.boolParamList;
            }

            if (gadget.intParamCnt > 0)
            {
                instance.GetComponent<Gadget>().intParamList = gadget.intParamList;
            }

            
            instance.GetComponent<Gadget>().gadgetId = gadget.gadgetId;
            instance.GetComponent<Gadget>().gadgetName = gadget.gadgetName;
            instance.GetComponent<Gadget>().guiUpdateTime = 0.2f;

            DesktopGadgets.Instance.AddInstance(instance.GetComponent<Gadget>());
        }
    }
}

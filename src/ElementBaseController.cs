using UnityEngine;

/// <summary>
/// Base for scripts that act on the desktop elements. <c>selected</c> is read from the current
/// selection every time, so it is correct whatever messages the derived class declares.
/// </summary>
public class ElementBaseController : MonoBehaviour
{
    protected bool selected => MainScript.selectedElements.Count > 0;
}

using System.Collections.Generic;

namespace WEACore
{
    /// <summary>
    /// Registry of the gadgets living on the desktop. Destroyed gadgets (Unity null) are dropped
    /// when a new one is added.
    /// </summary>
    public class DesktopGadgets
    {
        private static DesktopGadgets instance;
        public static DesktopGadgets Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DesktopGadgets();
                }
                return instance;
            }
        }

        private readonly List<Gadget> gadgets = new List<Gadget>();

        public void AddInstance(Gadget gadget)
        {
            gadgets.RemoveAll(g => g == null);
            gadgets.Add(gadget);
        }
    }
}

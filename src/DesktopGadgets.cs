using System.Collections.Generic;
using System.Linq;

namespace WEACore
{
    /// <summary>
    /// Registry of the gadgets living on the desktop. Destroyed gadgets (Unity null) are dropped
    /// whenever the list is touched.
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

        public IEnumerable<Gadget> Gadgets
        {
            get
            {
                gadgets.RemoveAll(g => g == null);
                return gadgets.ToList();
            }
        }

        public void AddInstance(Gadget gadget)
        {
            gadgets.RemoveAll(g => g == null);
            if (gadget != null && !gadgets.Contains(gadget))
            {
                gadgets.Add(gadget);
            }
        }
    }
}

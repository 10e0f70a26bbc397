using System;
using System.Linq;

using Autodesk.Revit.UI;

namespace Garriria.RevitPlugin.Utils
{
    internal static class RibbonExtensions
    {
        /// <summary>
        /// Finds the named panel on the tab, or creates it (and the tab) when there is none.
        /// The tab name "addins" means Revit's own Add-Ins tab.
        /// </summary>
        public static RibbonPanel GetRibbonPanel(this UIControlledApplication application, string tabName, string panelName)
        {
            var addIns = string.Equals(tabName, "addins", StringComparison.OrdinalIgnoreCase);
            var panels = addIns ? application.GetRibbonPanels(Tab.AddIns) : application.GetRibbonPanels(tabName);
            var panel = panels.FirstOrDefault(X => X.Name == panelName);
            if (panel != null)
            {
                return panel;
            }
            return addIns ? application.CreateRibbonPanel(Tab.AddIns, panelName) : application.CreateRibbonPanel(tabName, panelName);
        }
    }
}

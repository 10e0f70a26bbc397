/*
 * Switches the resource culture to a language code and queues an action on the external event
 * manager that relabels the add-in's push buttons. Relabelling happens later, when the queued
 * action runs with the application, not during this call.
 */
using Garriria.RevitPlugin.EventManager;
using Garriria.RevitPlugin.MVVM;
using Garriria.RevitPlugin.Resources.Languages;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Globalization;
using System.Reflection;

namespace Garriria.RevitPlugin.Model.Translations
{
    [ConcreteOf(typeof(ITranslator))] public class Translator : ITranslator
    {
        public void TranslateRibbon(string code)
        {
            // Turns codes such as "en_US" into "en-US" for CultureInfo, which throws
            // CultureNotFoundException for unknown names.
            code = code.Replace("_", "-");
            Resources.Languages.Resources.Culture = new CultureInfo(code);

            IExternalEventManager eventManager = ServiceLocator.Instance.GetInstance<IExternalEventManager>();
            
            QueueItemAction queueItem = new QueueItemAction
            {
                ActionToExecute = (app => {
                    // If no panel with this exact name exists under the add-ins tab, the action
                    // does nothing.
                    var garririaPanel = app.GetRibbonPanels(Tab.AddIns).Where(x => x.Name == "DorraVel Garriria").FirstOrDefault();
                    if (garririaPanel != null)
                    {
                        foreach (RibbonItem item in garririaPanel.GetItems())
                        {
                            if (item.ItemType == RibbonItemType.PushButton)
                            {
                                // Each button's name is used as the name of a public static
                                // resource property; buttons with no matching property, and items
                                // that are not push buttons, keep their current text.
                                PropertyInfo property = typeof(Resources.Languages.Resources).GetProperty(item.Name, BindingFlags.Static | BindingFlags.Public);
                                if (property != null)
                                {
                                    item.ItemText = (string)property.GetValue(null);
                                }
                            }
                        }
                    }
                })
            };

            eventManager.EnqueueItem(queueItem);
        }
    }
}

/*
 * Finds this plugin's ribbon controls by reflecting over its own types and changes them while
 * Revit runs. Each method scans an assembly for types that carry a ButtonAttribute or
 * ComboBoxAttribute and picks the one whose Name is a fixed string. It then uses that attribute's
 * PanelName and Name to find the live panel and control among the ribbon panels. The two
 * EnableDisableNeutral overloads show or hide the button, one for the startup-time
 * UIControlledApplication and one for the command-time UIApplication. ActivateDeactivateNeutral
 * swaps the button's icons, and SetVisualLod selects a combo box entry. No state is kept between
 * calls, so every call repeats the scan.
 */
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Ribbon;
using Garriria.RevitPlugin.Utils;
using System;
using System.Linq;
using System.Reflection;

namespace Garriria.RevitPlugin.Configuration.PluginConfiguration
{
    static class GUIConfigurationChanges
    {
        /// <summary>
        /// Visible and Enabled always get the same value, so the button is either shown and usable
        /// or hidden and inactive. attribute.Name does two jobs: it picks the type here and then
        /// names the PushButton on the ribbon, so both must match.
        /// </summary>
        public static void EnableDisableNeutral(this UIApplication application, bool enable)
        {
            // The button is found by its ButtonAttribute Name "Neutraal", matched with case; if no
            // type carries it, neutralCommand is null and the next line throws.
            var neutralCommand = Assembly.GetAssembly(typeof(CommandContainer))
                     .GetTypes()
                     .Where(X => X.GetCustomAttributes(true)
                                     .OfType<ButtonAttribute>().Count() > 0)
                     .Select(X => new Tuple<Type, ButtonAttribute>(X, X.GetCustomAttributes(true).OfType<ButtonAttribute>().FirstOrDefault()))
                     .ToList()
                     .Where(X => String.Equals(X.Item2.Name, "Neutraal"))
                     .FirstOrDefault();

            ButtonAttribute attribute = neutralCommand.Item2;

            // The panel is matched on attribute.PanelName and the button on attribute.Name, both
            // ignoring case, while the type lookup above compares with case. The control must
            // already have been created on the ribbon under those names.
            PushButton push = application.GetRibbonPanels()
                                              .FirstOrDefault(X => String.Equals(X.Name, attribute.PanelName, StringComparison.OrdinalIgnoreCase))
                                              .GetItems()
                                              .OfType<PushButton>()
                                              .FirstOrDefault(X => String.Equals(X.Name, attribute.Name, StringComparison.OrdinalIgnoreCase));

            if (enable) {
                push.Visible = true;
                push.Enabled = true;
            }
            else {
                push.Visible = false;
                push.Enabled= false;
            }
        }

        /// <summary>
        /// Does the same lookup and toggle as the UIApplication overload, for code that runs during
        /// add-in startup, where only a UIControlledApplication is available.
        /// </summary>
        public static void EnableDisableNeutral(this Autodesk.Revit.UI.UIControlledApplication application, bool enable)
        {
            var neutralCommand = Assembly.GetAssembly(typeof(CommandContainer))
                                 .GetTypes()
                                 .Where(X => X.GetCustomAttributes(true)
                                                 .OfType<ButtonAttribute>().Count() > 0)
                                 .Select(X => new Tuple<Type, ButtonAttribute>(X, X.GetCustomAttributes(true).OfType<ButtonAttribute>().FirstOrDefault()))
                                 .ToList()
                                 .Where(X => String.Equals(X.Item2.Name, "Neutraal"))
                                 .FirstOrDefault();

            ButtonAttribute attribute = neutralCommand.Item2;

            PushButton push = application.GetRibbonPanels()
                                              .FirstOrDefault(X => String.Equals(X.Name, attribute.PanelName, StringComparison.OrdinalIgnoreCase))
                                              .GetItems()
                                              .OfType<PushButton>()
                                              .FirstOrDefault(X => String.Equals(X.Name, attribute.Name, StringComparison.OrdinalIgnoreCase));

            if (enable) {
                push.Visible = true;
                push.Enabled = true;
            }
            else {
                push.Visible = false;
                push.Enabled = false;
            }
        }

        /// <summary>
        /// Leaves visibility alone and only changes the icons. When makeneutral is false, it
        /// restores the pair named in the ButtonAttribute. When it is true, it loads a fixed pair
        /// of resources: the name ending in _32 as LargeImage and the one ending in _16 as Image.
        /// </summary>
        public static void ActivateDeactivateNeutral(this Autodesk.Revit.UI.UIApplication application, Boolean makeneutral)
        {
            // This one assembly is both scanned for the attribute and handed to ImageUtil, so the
            // icons must be resources of the assembly that holds CommandContainer.
            Assembly assembly = Assembly.GetAssembly(typeof(CommandContainer));

            var neutralCommand = assembly
                                 .GetTypes()
                                 .Where(X => X.GetCustomAttributes(true)
                                                 .OfType<ButtonAttribute>().Count() > 0)
                                 .Select(X => new Tuple<Type, ButtonAttribute>(X, X.GetCustomAttributes(true).OfType<ButtonAttribute>().FirstOrDefault()))
                                 .ToList()
                                 .Where(X => String.Equals(X.Item2.Name, "Neutraal"))
                                 .FirstOrDefault();

            ButtonAttribute attribute = neutralCommand.Item2;

            PushButton push = application.GetRibbonPanels()
                                              .FirstOrDefault(X => String.Equals(X.Name, attribute.PanelName, StringComparison.OrdinalIgnoreCase))
                                              .GetItems()
                                              .OfType<PushButton>()
                                              .FirstOrDefault(X => String.Equals(X.Name, attribute.Name, StringComparison.OrdinalIgnoreCase));
            if (!makeneutral) {
                push.Image = ImageUtil.GetEmbeddedImageShortName(assembly, attribute.Image);
                push.LargeImage = ImageUtil.GetEmbeddedImageShortName(assembly, attribute.LargeImage);
            }
            else {
                // These names are written here rather than read from the attribute, so renaming
                // those resource files means changing these two strings.
                string neutralLargeImage = "Resources.Neutraal_Merkloos_3_32.png";
                string neutralImage = "Resources.Neutraal_Merkloos_3_16.png";
                push.Image = ImageUtil.GetEmbeddedImageShortName(assembly, neutralImage);
                push.LargeImage = ImageUtil.GetEmbeddedImageShortName(assembly, neutralLargeImage);
            }
        }

        /// <summary>
        /// Selects the combo box entry for a numeric level. The member name is built as "LOD " plus
        /// the number, so lod 3 looks for "LOD 3", ignoring case.
        /// </summary>
        public static void SetVisualLod(this UIApplication application, int lod)
        {
            // Unlike the button methods, this scan runs over the assembly of ComboBoxBase and
            // looks for a ComboBoxAttribute whose Name is "LOD", compared with case.
            var lodCommand = Assembly.GetAssembly(typeof(ComboBoxBase))
                         .GetTypes()
                         .Where(X => X.GetCustomAttributes(true)
                                         .OfType<ComboBoxAttribute>().Count() > 0)
                         .Select(X => new Tuple<Type, ComboBoxAttribute>(X, X.GetCustomAttributes(true).OfType<ComboBoxAttribute>().FirstOrDefault()))
                         .ToList()
                         .Where(X => String.Equals(X.Item2.Name, "LOD"))
                         .FirstOrDefault();

            ComboBoxAttribute attribute = lodCommand.Item2;

            ComboBox combo = application.GetRibbonPanels()
                                              .FirstOrDefault(X => String.Equals(X.Name, attribute.PanelName, StringComparison.OrdinalIgnoreCase))
                                              .GetItems()
                                              .OfType<ComboBox>()
                                              .FirstOrDefault(X => String.Equals(X.Name, attribute.Name, StringComparison.OrdinalIgnoreCase));
            // If no member has that name, found is null and that null is what gets assigned to
            // Current.
            ComboBoxMember found = combo.GetItems().OfType<ComboBoxMember>().FirstOrDefault(X => String.Equals(X.Name, String.Format("LOD {0}", lod), StringComparison.OrdinalIgnoreCase));
            combo.Current = found;
        }

    }
}

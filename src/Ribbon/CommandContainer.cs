/*
 * Builds the add-in's ribbon from attributes. BuildRibbon scans this assembly for classes that
 * carry an IRibbonMetaData attribute, groups them by tab and panel, and adds a push button, a
 * separator or a combo box for each class in PanelIndex order. A button runs the attributed class
 * as its command, and a combo box calls the class's static Options and CurrentChanged methods
 * through reflection. The constructor and the Dispose methods keep no state and do no cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.Resources;

using Garriria.RevitPlugin.Utils;

namespace Garriria.RevitPlugin.Ribbon
{
    /// <summary>
    /// A container class for all of the ribbon items in the application.
    /// </summary>
    internal class CommandContainer : IDisposable
    {
        public CommandContainer(AddinBase addinbase)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {

        }



        public void BuildRibbon(UIControlledApplication application)
        {
            var asm = Assembly.GetAssembly(typeof(CommandContainer));
            // Only the first IRibbonMetaData attribute on a class is paired with it. That
            // attribute decides the class's panel group and order, while the branches below look
            // up the specific attribute type again.
            var classes = asm.GetTypes()
                             .Where(X => X.GetCustomAttributes(true).OfType<IRibbonMetaData>().Count() > 0)
                             .Select(X => new Tuple<Type, IRibbonMetaData>(X, X.GetCustomAttributes(true).OfType<IRibbonMetaData>().FirstOrDefault()))
                             .ToList();

            // The key joins the tab and panel names with an underscore; for example, tab "Tools"
            // and panel "Units" give "Tools_Units". Groups come in the order in which their first
            // class appears in the assembly's type list.
            foreach (var panelItems in classes.GroupBy(X => $"{X.Item2.TabName}_{X.Item2.PanelName}"))
            {
                // OrderBy is stable, so classes that share a PanelIndex keep their type-list
                // order. A class with more than one kind of ribbon attribute goes to the first
                // branch that matches: button, then separator, then combo box.
                foreach (var ribbonItem in panelItems.OrderBy(X => X.Item2.PanelIndex))
                {
                    if (ribbonItem.Item1.GetCustomAttributes(true).OfType<ButtonAttribute>().Count() > 0)
                    {
                        var commandType = ribbonItem.Item1;
                        var cmd = commandType.GetCustomAttributes(true).OfType<ButtonAttribute>().FirstOrDefault();

                        var panel = application.GetRibbonPanel(cmd.TabName, cmd.PanelName);
                        var resourceType = typeof(Garriria.RevitPlugin.Resources.Languages.Resources);


                        // A static resource property named after the button replaces the
                        // attribute's Text, which gives a localized label. Without one, Text is
                        // kept.
                        var property = resourceType.GetProperty(cmd.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                        if (property != null)
                        {
                            cmd.Text = (string)property.GetValue(null, null);
                        }

                        // Revit runs the button by loading commandType.FullName from this
                        // assembly's file path.
                        var button = panel.AddItem(new PushButtonData(cmd.Name, cmd.Text, asm.Location, commandType.FullName)) as PushButton;

                        // A class that also implements IExternalCommandAvailability serves as the
                        // availability check for its own button.
                        if (commandType.GetInterfaces().Any(Z => Z.Equals(typeof(IExternalCommandAvailability))))
                        {
                            button.AvailabilityClassName = commandType.FullName;
                        }

                        if (button != null)
                        {
                            if (!string.IsNullOrEmpty(cmd.LargeImage))
                            {
                                button.LargeImage = ImageUtil.GetEmbeddedImageShortName(asm, cmd.LargeImage);
                            }
                            if (!string.IsNullOrEmpty(cmd.Image))
                            {
                                button.Image = ImageUtil.GetEmbeddedImageShortName(asm, cmd.Image);
                            }

                            button.Enabled = cmd.Enabled;
                            button.Visible = cmd.Visible;
                        }
                    }
                    else if (ribbonItem.Item1.GetCustomAttributes(true).OfType<RibbonSeparatorAttribute>().Count() > 0)
                    {
                        var panel = application.GetRibbonPanel(ribbonItem.Item2.TabName, ribbonItem.Item2.PanelName);
                        panel.AddSeparator();
                    }
                    else if (ribbonItem.Item1.GetCustomAttributes(true).OfType<ComboBoxAttribute>().Count() > 0)
                    {
                        var panel = application.GetRibbonPanel(ribbonItem.Item2.TabName, ribbonItem.Item2.PanelName);
                        var commandType = ribbonItem.Item1;
                        var cmd = commandType.GetCustomAttributes(true).OfType<ComboBoxAttribute>().FirstOrDefault();
                        var comboboxData = new ComboBoxData(cmd.Name)
                        {
                            LongDescription = cmd.LongDescription,
                        };
                        if (!string.IsNullOrEmpty(cmd.TooltipImage))
                        {
                            comboboxData.ToolTipImage = ImageUtil.GetEmbeddedImageShortName(asm, cmd.TooltipImage);
                        }

                        comboboxData.Name = cmd.Name;
                        comboboxData.ToolTip = cmd.Tooltip;

                        var comboBox = panel.AddItem(comboboxData) as ComboBox;
                        // On every change, the handler looks up the class's public CurrentChanged
                        // method by name and invokes it as a static method with the sender and the
                        // event args.
                        comboBox.CurrentChanged += (a, e) => ribbonItem.Item1.GetMethod("CurrentChanged")
                                                                    .Invoke(null, new object[] { a, e });

                        // Options is called once, when the ribbon is built. Each string it returns
                        // becomes both the member's internal name and its displayed text.
                        foreach (var option in ribbonItem.Item1.GetMethod("Options")
                                       .Invoke(null, null) as List<string>)
                        {
                            var memberData = new ComboBoxMemberData(option, option);
                            comboBox.AddItem(memberData);
                        }
                    }
                }
            }
        }
    }
}

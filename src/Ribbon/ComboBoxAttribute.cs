using System;
using System.Collections.Generic;

using Autodesk.Revit.UI;

namespace Garriria.RevitPlugin.Ribbon
{
    /// <summary>
    /// Specifies the attributes associated with a Ribbon Combobox item.
    /// When using this field in a <see cref="IExternalApplication"/> class, the class must 
    /// contain the following public static methods...
    /// 
    /// 	List&lt;string&gt; Options(); - Which returns all of the options for the combo box.
    ///     Eg
    ///     public static List&lt;string> Options() => new List&lt;string>() { "TestValue", "TestValue1" };
    /// 
    ///     void DropDownOpened(object sender, ComboBoxDropDownOpenedEventArgs ea);
    ///     Eg
    ///     public static void DropDownOpened(object sender, ComboBoxDropDownOpenedEventArgs ea) { }
    /// 
    ///     void DropDownClosed(object sender, ComboBoxDropDownClosedEventArgs ea);
    ///     Eg
    ///     public static void DropDownClosed(object sender, ComboBoxDropDownClosedEventArgs ea) { }
    /// 
    ///     void CurrentChanged(object sender, ComboBoxCurrentChangedEventArgs ea);
    ///     Eg
    ///     public static void CurrentChanged(object sender, ComboBoxCurrentChangedEventArgs ea) { }
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    // ReSharper disable once ClassNeverInstantiated.Global
    public class ComboBoxAttribute : Attribute, IRibbonMetaData
    {
        #region Interface Implementations

        /// <summary>
        /// Specifies the position of the combo box within its panel.
        /// </summary>
        public int PanelIndex { get; set; }

        /// <summary>
        /// Items with the same TabName and PanelName go into one panel. BuildRibbon passes both to
        /// GetRibbonPanel.
        /// </summary>
        public string TabName { get; set; }
        public string PanelName { get; set; }

        /// <summary>
        /// Specifies the long description of the combo box.
        /// </summary>
        public string LongDescription { get; set; }

        /// <summary>
        /// Specifies the combo box name, this need not be the same as the class name 
        /// and will be used in the ribbon and toolbar.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Specifies the tool tip of the combo box.
        /// </summary>
        public string Tooltip { get; set; }


        /// <summary>
        /// Specifies the tool tip image of the combo box.
        /// </summary>
        public string TooltipImage { get; set; }

        #endregion

        /// <summary>
        /// Indicates that the combo box is visible or not
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Indicates that the combo box is enabled or not
        /// </summary>
        public bool Enabled { get; set; }

        public string Options { get; set; }
    }

    /// <summary>
    /// Placeholder versions of the four static members that ComboBoxAttribute lists for a combo box
    /// class.
    /// </summary>
    internal abstract class ComboBoxBase
    {
        /// <summary>
        /// A single placeholder entry, so a combo box built from these defaults still has one
        /// member.
        /// </summary>
        public static List<string> Options() => new List<string>() { "NoOptionsSet" };

        /// <summary>
        /// These handlers deliberately do nothing. They only give the members the expected
        /// signatures.
        /// </summary>
        public static void DropDownOpened(object sender, ComboBoxDropDownOpenedEventArgs e)
        {
        }

        public static void DropDownClosed(object sender, ComboBoxDropDownClosedEventArgs e)
        {
        }

        public static void CurrentChanged(object sender, ComboBoxCurrentChangedEventArgs e)
        {
        }
    }
}

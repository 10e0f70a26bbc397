using System;

namespace Garriria.RevitPlugin.Ribbon
{
    /// <summary>
    /// Marks a command class as a push button on the ribbon. The button is enabled and visible
    /// unless the attribute says otherwise.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ButtonAttribute : Attribute, IButtonMetaData
    {
        public ButtonAttribute(string tabName, string panelName, string name, string text)
        {
            TabName = tabName;
            PanelName = panelName;
            Name = name;
            Text = text;
        }

        public int PanelIndex { get; set; }

        public string TabName { get; set; }

        public string PanelName { get; set; }

        public string LongDescription { get; set; }

        /// <summary>
        /// The button's name, which is also the resource key of its localized label.
        /// </summary>
        public string Name { get; set; }

        public string Tooltip { get; set; }

        public string TooltipImage { get; set; }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public string Text { get; set; }

        public string Image { get; set; }

        public string LargeImage { get; set; }
    }
}

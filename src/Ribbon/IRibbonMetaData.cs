/*
 * Describes where and how a ribbon item appears: panel position, tab and panel names, description
 * and tooltip texts, tooltip image, and visible and enabled flags.
 */
namespace Garriria.RevitPlugin.Ribbon
{
    internal interface IRibbonMetaData
    {
        int PanelIndex { get; }

        string TabName { get; }

        string PanelName { get; }

        string LongDescription { get; }

        string Name { get; }

        string Tooltip { get; }

        string TooltipImage { get; }

        bool Visible { get; }

        bool Enabled { get; }
    }
}

using System;

namespace Garriria.RevitPlugin.Ribbon;

/// <summary>
/// Indicates that the use of the class is to specify a ribbon separator
/// </summary>
public class RibbonSeparatorAttribute : Attribute, IRibbonMetaData
{
	#region Interface Implementations

	/// <summary>
	/// Specifies the position of the separator within its panel.
	/// </summary>
	public int PanelIndex { get; set; }

	/// <summary>
	/// Specifies the Tab for the ribbon RevitCommand to be located
	/// </summary>
	public string TabName { get; set; }

	/// <summary>
	/// Specifies the Panel for the ribbon RevitCommand to be located
	/// </summary>
	public string PanelName { get; set; }

	/// <summary>
	/// Specifies the long description of the RevitCommand.
	/// </summary>
	public string LongDescription { get; set; }

	/// <summary>
	/// Specifies the RevitCommand name, this need not be the same as the command class name.
	/// This is only defined for a Separator just incase it needs to be referenced again.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Specifies the RevitCommand tool tip.
	/// This is only here for a Separator to maintain naming conventions just incase it needs
	/// to be referenced again.
	/// </summary>
	public string Tooltip { get; set; }

	/// <summary>
	/// Specifies the RevitCommand tool tip image.
	/// This is only defined for a Separator just incase it needs to be referenced again.
	/// </summary>
	public string TooltipImage { get; set; }

    #endregion

    /// <summary>
    /// Indicates that the RevitCommand is visible or not
    /// </summary>
    public bool Visible { get; set; }

    /// <summary>
    /// Indicates that the RevitCommand is enabled or not
    /// </summary>
    public bool Enabled { get; set; }
}

/*
 * Holds one classification entry as a property key, label and value.
 */
namespace Garriria.RevitPlugin.ViewModel.Selector;

internal class AvailableClassification
{
    public string? PimPropertyKey { get; set; }
    public string? PimLabel { get; set; }
    public string? PimValue { get; set; }
}

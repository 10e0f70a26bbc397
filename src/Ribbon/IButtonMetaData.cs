/*
 * Button ribbon metadata that adds label text and small and large image names.
 */
namespace Garriria.RevitPlugin.Ribbon
{
    internal interface IButtonMetaData : IRibbonMetaData
    {
        string Text { get; }

        string Image { get; }

        string LargeImage { get; }
    }
}

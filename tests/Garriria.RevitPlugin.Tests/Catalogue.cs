using CatalogueServer;
using Garriria.RevitPlugin.Properties;

namespace Garriria.RevitPlugin.Tests;

/// <summary>
/// Starts the catalogue and relay stand-in once, in-process, and points the add-in's settings at
/// it (the LOCAL database, Dutch).
/// </summary>
internal static class Catalogue
{
    private static readonly Lazy<CatalogueHost> host = new(() =>
    {
        var started = new CatalogueHost(CatalogueHost.DefaultPrefix, CatalogueHost.DefaultDataFolder);
        started.Start();
        return started;
    });

    public static CatalogueHost Start()
    {
        _ = RevitHost.UiApp; // the add-in's services registered
        Settings.Default.DatabaseCode = "LOCAL";
        Settings.Default.Language = "nl_NL";
        return host.Value;
    }
}

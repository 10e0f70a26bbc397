namespace Garriria.RevitPlugin.ExposedFunctions
{
    using CefSharp;
    public interface IExposedJavascriptFunctions
    {
        /// <summary>
        /// Results reach the page only through the resolve or reject callback, not a return value.
        /// </summary>
        void GetGarririaPluginVersion(IJavascriptCallback resolve, IJavascriptCallback reject);

        /// <summary>
        /// Retrieves a collection of used garriria systems in the current revit document.
        /// </summary>
        /// <param name="resolve">Callback for a successful invocation</param>
        /// <param name="reject">Callback for a failed invocation</param>
        /// <returns>returns a collection of <see cref="GarririaSystemData"/> as a json structure to UI</returns>
        void GetUsedGarririaSystemsData(IJavascriptCallback resolve, IJavascriptCallback reject);
        
        /// <summary>
        /// Imports the requested Garriria system along with its dependencies
        /// </summary>
        /// <param name="config">Garriria <see cref="SystemConfiguration"/> parsed from UI as a json structure</param>
        /// <param name="resolve">Callback for a successful invocation</param>
        /// <param name="reject">Callback for a failed invocation</param>
        /// <returns>result either message or throws exception</returns>
        void DownloadGarririaSystem(object config, IJavascriptCallback resolve, IJavascriptCallback reject);

        /// <summary>
        /// Switches the level of detail used by the layout tool and reports back through the
        /// callbacks.
        /// </summary>
        void ChangeGarririaLODForLayoutTool(IJavascriptCallback resolve, IJavascriptCallback reject);

        /// <summary>
        /// Retrieves a Garriria system by a given Garriria system code
        /// </summary>
        /// <param name="garririaSystemCode">Garriria system code</param>
        /// <param name="resolve">Callback for a successful invocation</param>
        /// <param name="reject">Callback for a failed invocation</param>
        /// <returns>returns <see cref="GarririaSystemData"/> as a json structure to UI</returns>
        void GetGarririaSystemData(string garririaSystemCode, IJavascriptCallback resolve, IJavascriptCallback reject);

        /// <summary>
        /// Sends the database settings to the page through the resolve callback.
        /// </summary>
        void GetDatabaseSettings(IJavascriptCallback resolve, IJavascriptCallback reject);
        
        /// <summary>
        /// Receives the chosen database from the page as an untyped object.
        /// </summary>
        void SetActiveDatabase(object setting, IJavascriptCallback resolve, IJavascriptCallback reject);
    }
}

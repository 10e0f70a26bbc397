namespace Garriria.RevitPlugin.Controllers
{
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Defines the members for the base of all command logic
    /// </summary>
    internal interface IBaseLogicController
    {
        /// <summary>
        /// Orchestrates the import/update process 
        /// </summary>
        /// <param name="commandData">The <see cref="ExternalCommandData" /> parameter</param>
        void Run(ExternalCommandData commandData);

        /// <summary>
        /// Close the socket that is listening for new task executing event
        /// </summary>
        void CloseSocket();
    }
}

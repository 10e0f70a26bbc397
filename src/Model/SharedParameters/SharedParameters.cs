/*
 * Adds and looks up parameter definitions in one group of a private shared-parameter file, then
 * tries to put back the shared-parameter file path the Revit application had before. Each lookup
 * first calls GetDefinitions, which records the current path in originalSharedParameterFile,
 * creates the private file if it is absent, points Revit at it and opens it.
 * EnsureParameterGroupSection then finds or creates the group, and a finally block writes the
 * recorded path back. Because GetDefinitions and the finally blocks share that field, the
 * recording must happen before the path is overwritten. Reset deletes the private file so it is
 * rebuilt empty on next use.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;

namespace Garriria.RevitPlugin.Model.SharedParameters
{
    internal class SharedParameters : ISharedParameters
    {
        private const string PARAMETER_GROUP = "Garriria";
        private FileInfo physicalSharedParametersFile;
        private FileInfo originalSharedParameterFile;
        private UIControlledApplication application;

        /// <summary>
        /// Only the containing directory is created here, so that the later Create in
        /// GetDefinitions has somewhere to write; the file itself is made on first use.
        /// </summary>
        public SharedParameters(FileInfo filename, UIControlledApplication application)
        {
            this.application = application;

            if (!filename.Directory.Exists)
            {
                filename.Directory.Create();
            }

            physicalSharedParametersFile = filename;
        }

        public void EnsureDefinition(string name, ForgeTypeId type)
        {
            try
            {
                DefinitionFile definitions = GetDefinitions();
                DefinitionGroup parameterGroup = EnsureParameterGroupSection(definitions);
                // Matching ignores case, so after "Area" exists a call with "area" creates
                // nothing.
                if (parameterGroup.Definitions.FirstOrDefault(X =>
                        string.Equals(X.Name, name, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    parameterGroup.Definitions.Create(new ExternalDefinitionCreationOptions(name, type));
                }
            }
            finally
            {
                // A null recorded file means the previous path was blank or whitespace, and it is
                // restored as an empty string.
                application.ControlledApplication.SharedParametersFilename =
                    originalSharedParameterFile == null ? "" : originalSharedParameterFile.FullName;
            }
        }

        public Definition RetrieveParameterDefinition(string name)
        {
            try
            {
                DefinitionFile definitions = GetDefinitions();
                // Returns null when no definition matches, but the group is still created if it
                // was missing, because EnsureParameterGroupSection adds it.
                return EnsureParameterGroupSection(definitions).Definitions.FirstOrDefault(X =>
                    string.Equals(X.Name, name, StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                application.ControlledApplication.SharedParametersFilename =
                    originalSharedParameterFile == null ? "" : originalSharedParameterFile.FullName;
            }
        }

        public void Reset()
        {
            // Refresh is needed because FileInfo caches Exists from when it was last read.
            physicalSharedParametersFile.Refresh();
            if (physicalSharedParametersFile.Exists)
            {
                physicalSharedParametersFile.Delete();
            }
        }

        private DefinitionFile GetDefinitions()
        {
            // A blank or whitespace path is recorded as null rather than as a FileInfo.
            if (string.IsNullOrWhiteSpace(application.ControlledApplication.SharedParametersFilename))
            {
                originalSharedParameterFile = null;
            }
            else
            {
                originalSharedParameterFile =
                    new FileInfo(application.ControlledApplication.SharedParametersFilename);
            }

            physicalSharedParametersFile.Refresh();
            if (!physicalSharedParametersFile.Exists)
            {
                // Creates an empty file, and disposing the stream straight away releases it so
                // Revit can open it.
                using (physicalSharedParametersFile.Create())
                {
                }
            }

            // This overwrites the application setting, which is why the original was captured
            // above first.
            application.ControlledApplication.SharedParametersFilename = physicalSharedParametersFile.FullName;
            return application.ControlledApplication.OpenSharedParameterFile();
        }

        private DefinitionGroup EnsureParameterGroupSection(DefinitionFile definitions)
        {
            // The group name comparison ignores case, so an existing "garriria" group is reused
            // rather than duplicated.
            DefinitionGroup parameterGroup = definitions.Groups.ToList().FirstOrDefault(X =>
                string.Equals(X.Name, PARAMETER_GROUP, StringComparison.OrdinalIgnoreCase));
            if (parameterGroup == null)
            {
                parameterGroup = definitions.Groups.Create(PARAMETER_GROUP);
            }

            return parameterGroup;
        }
    }
}

/*
 * Defines named string constants and nothing else, so the empty constructor creates an object with
 * no state; everything is read through the class name. The bracketed path names in the region
 * below appear, minus their brackets, as the names that WFStepParams.GetPath switches on.
 */
namespace Zensaro.WorkflowFramework
{
    public class WFStepConstants
    {
        public WFStepConstants()
        { 
        }

        #region WFStepParameter JSON file definition

        /// <summary>
        /// Each identifier keeps its square brackets. GetPath resolves the library, workflow,
        /// destination, temp and log names; for any other name, such as the configuration or source
        /// path, it returns an empty string.
        /// </summary>
        public const string WFConfigurationPath = "[CONFIGURATION_PATH]";
        public const string WFDataSourceIdentifier = "[DATA_SOURCE]";
        public const string WFDestinationPath = "[DESTINATION_PATH]";
        public const string WFLibraryPath = "[LIBRARY_PATH]";
        public const string WFSourcePath = "[SOURCE_PATH]";
        public const string WFTempPath = "[TEMP_PATH]";
        public const string WFUserInputIdentifier = "[USER_INPUT]";
        public const string WFWorkflowPath = "[WORKFLOW_PATH]";
        public const string WFWorkflowResource = "[WORKFLOW_RESOURCE]";
        public const string WFWorkflowScript = "[WORKFLOW_SCRIPT]";
        public const string WFLogPath = "[LOG_PATH]";

        #endregion WFStepParameter JSON file definition

        public const string WFActionName = "action";
        public const string WFArrFileAttributeName = "arrFile";
        /// <summary>
        /// Message strings with a {0} placeholder are meant for string.Format, which fills in a
        /// file name, key or extension.
        /// </summary>
        public const string WFCannotCreateFile = "The workflow parameter file {0} could not be created.";
        public const string WFDataSourceKey = "dataSource";
        public const string WFErrorStrategyName = "errorStrategy";
        public const string WFMissingUserInputError = "The user input for {0} could not be found.";
        public const string WFNoSourceTemplateInformation = "Could not find source information for the extension {0}";
        public const string WFParameterFileError = "Could not load template parameter file {0}.";
        public const string WFPathError = "Unable to locate the path for {0}.";
        public const string WFReportFileKey = "reportFile";
        public const string WFResultsFileKey = "resultsFile";
        public const string WFSampleSourceKey = "sampleSource";
        public const string WFSourceKey = "source";
        public const string WFTemplateColumnKey = "templateColumn";
    }
}

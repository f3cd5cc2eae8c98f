/*
 * Carries the inputs for building one workflow step parameter file: folder paths, named data
 * source lists, two parameter dictionaries, and an ErrorMsg that the step file creator writes
 * back. The creator resolves step parameter names through AptAnalysisParams first and
 * WorkflowParams second, expands data sources through DataSource, and turns path directive names
 * into folders through GetPath. DeepCopy returns an instance whose lists and dictionaries can be
 * changed without affecting the source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Zensaro.WorkflowFramework.Properties;
using System.Collections;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Every field is a string, bool, List&lt;string&gt; or dictionary of those, so the whole
    /// object can go through .NET serialization.
    /// </summary>
    [Serializable()]
    public class WFStepParams : IWorkflowStepParameters
    {
        #region Public Variables

        /// <summary>
        /// Gets or sets the array type (e.g. GenomeWideSNP_6.0, Mapping250K_NSP, etc.).
        /// </summary>
        /// <value>
        /// The type of the assay.
        /// </value>
        public List<string> ArrayType
        {
            get { return arrayType; }
            set { arrayType = value; }
        }

        public string AnalysisConfigurationFile
        {
            get { return analysisConfigurationFile; }
            set { analysisConfigurationFile = value; }
        }

        public string APTParamFile
        {
            get { return aptParamFile; }
            set { aptParamFile = value; }
        }

        public string WorkflowScriptName
        {
            get { return workflowScriptName; }
            set { workflowScriptName = value; }
        }

        public string WorkflowShortName
        {
            get { return workflowShortName; }
            set { workflowShortName = value; }
        }

        public string LibraryPath
        {
            get { return libraryPath; }
            set { libraryPath = value; }
        }

        public string ExecutableName
        {
            get { return executableName; }
            set { executableName = value; }
        }

        /// <summary>
        /// Maps a data source name to its values. The step file creator writes one record per index
        /// and fails when two lists that a single parameter uses have different counts; for
        /// example, lists of 3 and 4 entries give a count error.
        /// </summary>
        public Dictionary<string, List<string>> DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }
        
        /// <summary>
        /// Checked before WorkflowParams when a step parameter name is resolved, so a key present
        /// in both takes its value from here.
        /// </summary>
        public Dictionary<string, string> AptAnalysisParams
        {
            get { return aptAnalysisParams; }
            set { aptAnalysisParams = value; }
        }

        public Dictionary<string, string> MetaData
        {
            get { return metaData; }
            set { metaData = value; }
        }

        /// <summary>
        /// Besides supplying parameter values, the "analysis" key here selects the active analysis,
        /// which makes the creator skip parameters tagged for another analysis.
        /// </summary>
        public Dictionary<string, string> WorkflowParams
        {
            get { return workflowParams; }
            set { workflowParams = value; }
        }

        /// <summary>
        /// The step file creator overwrites this on most failures and appends to it when the file
        /// build fails, so it can hold more than one message.
        /// </summary>
        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }

        public List<string> WarningMsg
        {
            get { return warningMsg; }
            set { warningMsg = value; }
        }

        /// <summary>
        /// Only these three bool flags have their backing fields declared next to their properties;
        /// the other backing fields are grouped in the private region.
        /// </summary>
        private bool writeCalvinFormatOutput;
        public bool WriteCalvinFormatOutput
        {
            get { return writeCalvinFormatOutput; }
            set { writeCalvinFormatOutput = value; }
        }

 
        public string SourceFilesDataSource
        {
            get { return sourceFilesDataSource; }
            set { sourceFilesDataSource = value; }
        }

        public string ResultsFilesDataSource
        {
            get { return resultsFilesDataSource; }
            set { resultsFilesDataSource = value; }
        }

        public string LogFileName
        {
            get { return logFileName; }
            set { logFileName = value; }
        }

        private bool createAPTTempFolderFromOutput;
        public bool CreateAPTTempFolderFromOutput
        {
            get { return createAPTTempFolderFromOutput; }
            set { createAPTTempFolderFromOutput = value; }
        }

        private bool createAPTOutputFolder;
        public bool CreateAPTOutputFolder
        {
            get { return createAPTOutputFolder; }
            set { createAPTOutputFolder = value; }
        }

        public string ConfigurationFile
        {
            get { return configurationFile; }
            set { configurationFile = value; }
        }

        public string WorkflowFolder
        {
            get { return workflowFolder; }
            set { workflowFolder = value; }
        }

        public string OutputFolder
        {
            get { return outputFolder; }
            set { outputFolder = value; }
        }

        public string TempFolder
        {
            get { return tempFolder; }
            set { tempFolder = value; }
        }

        public string LogPath
        {
            get { return logPath; }
            set { logPath = value; }
        }
        #endregion Public Variables

        #region Private Variables

        /// <summary>
        /// Collections start empty rather than null, so callers can add entries at once. A setter
        /// can still store null, which DeepCopy carries over as null.
        /// </summary>
        private List<string> arrayType = new List<string>();
        private string analysisConfigurationFile = string.Empty;
        private string aptParamFile = string.Empty;
        private string workflowScriptName = string.Empty;
        private string workflowShortName = string.Empty;
        private string libraryPath = string.Empty;
        private string executableName = string.Empty;
        private Dictionary<string, List<string>> dataSource = new Dictionary<string, List<string>>();
        private Dictionary<string, string> aptAnalysisParams = new Dictionary<string, string>();
        private Dictionary<string, string> metaData = new Dictionary<string, string>();
        private Dictionary<string, string> workflowParams = new Dictionary<string, string>();
        private string errorMsg = string.Empty;
        private List<string> warningMsg = new List<string>();
        private string sourceFilesDataSource = string.Empty;
        private string resultsFilesDataSource = string.Empty;
        private string logFileName = string.Empty;
        private string configurationFile = string.Empty;
        private string workflowFolder = string.Empty;
        private string outputFolder = string.Empty;
        private string tempFolder = string.Empty;
        private string logPath = string.Empty;
        #endregion Private Variables

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public string GetPath(string path)
        {
            string paramString = string.Empty;

            // The match is exact and case-sensitive, and only bare names without brackets match.
            // Both "DESTINATION_PATH" and "OUTPUT_PATH" return OutputFolder. Any other name
            // returns an empty string, which GetWFStepPath treats as a failed lookup.
            switch (path)
            {
                case "LIBRARY_PATH":
                    paramString = LibraryPath;
                    break;
                case "WORKFLOW_PATH":
                    paramString = WorkflowFolder;
                    break;
                case "DESTINATION_PATH":
                case "OUTPUT_PATH":
                    paramString = OutputFolder;
                    break;
                case "TEMP_PATH":
                    paramString = TempFolder;
                    break;
                case "LOG_PATH":
                    paramString = LogPath;
                    break;
            }
            return paramString;
        }

        /// <summary>
        /// Deep Copies this instance.
        /// </summary>
        /// <returns></returns>
        public WFStepParams DeepCopy()
        {           
            // MemberwiseClone copies the bools and string references. Strings are immutable, so
            // sharing them is harmless, but the collection references would be shared too until
            // they are replaced below.
            WFStepParams copy = (WFStepParams)MemberwiseClone();
            copy.arrayType = CopyList(arrayType);
            copy.warningMsg = CopyList(warningMsg);
            copy.aptAnalysisParams = CopyDictionary(aptAnalysisParams);
            copy.metaData = CopyDictionary(metaData);
            copy.workflowParams = CopyDictionary(workflowParams);
            // When dataSource is null, the copy keeps the null it received from MemberwiseClone.
            if (dataSource != null)
            {
                // Reusing the source comparer keeps key lookups on the copy, such as a
                // case-insensitive comparer, behaving like the original's.
                copy.dataSource = new Dictionary<string, List<string>>(dataSource.Comparer);
                foreach (KeyValuePair<string, List<string>> pair in dataSource)
                {
                    // Each value list is copied as well, so adding a value to a copied data source
                    // leaves the original list unchanged.
                    copy.dataSource.Add(pair.Key, CopyList(pair.Value));
                }
            }
            return copy;
        }

        private static List<string> CopyList(List<string> source)
        {
            return source == null ? null : new List<string>(source);
        }

        private static Dictionary<string, string> CopyDictionary(Dictionary<string, string> source)
        {
            // Passing the comparer keeps key matching in the copy the same as in the source.
            return source == null ? null : new Dictionary<string, string>(source, source.Comparer);
        }
    }
}

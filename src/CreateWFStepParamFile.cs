using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework.Properties;
using Utilities;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Fills one workflow step parameter file from a template of instructions. Fields hold state
    /// from the last call, so one instance should serve one build at a time.
    /// </summary>
    public class CreateWFStepParamFile :IWFStepParamFileCreator
    {
        /// <summary>
        /// The active analysis
        /// </summary>
        protected string activeAnalysis = string.Empty;
        /// <summary>
        /// Key looked up both in WorkflowParams and inside each template parameter to pick the
        /// parameters that belong to the active analysis.
        /// </summary>
        private const string ACTIVE_ANALYSIS_KEY = "analysis";
        /// <summary>
        /// The workflow parameters that define the instructions for building the workflow step parameter file.
        /// </summary>
        protected IWorkflowStepParameters m_analysisParams;
        /// <summary>
        /// The writer for the workflow step parameter file.
        /// </summary>
        private WFStepParamsWriter m_writer;
        /// <summary>
        /// The input parameter definition file.  This is read first to determine the location of the parameters values that can be used in the creation of the workflow step parameter file.
        /// </summary>
        protected WFStepParameterReader m_reader;
        /// <summary>
        /// The logger.
        /// </summary>
        private ILogger m_Logger = null;

        /// <summary>
        /// Creates the WF step file.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="analysisParams">The analysis params.</param>
        /// <param name="jobOrderFileName">Name of the job order file.</param>
        /// <returns></returns>
        public bool CreateWFStepFile(JobItem job, IWorkflowStepParameters analysisParams, string jobOrderFileName)
        {
            // Any exception is logged and turned into a false return with ErrorMsg set, so callers
            // only need to check the result.
            try
            {
                m_analysisParams = analysisParams;
                // JobParams is passed on as the template file name. Loading creates a new reader,
                // replacing any earlier one.
                if (!LoadParameters(job.JobParams))
                {
                    return false;
                }
                return BuildParamFile(job.JobName, jobOrderFileName);
            }
            catch (System.Exception ex)
            {
                CreateFileException(ex, jobOrderFileName);
            }
            return false;
        }

        /// <summary>
        /// Does not load a template. It selects a set on the reader kept from an earlier call, so
        /// LoadParameters or another overload must have run first on this instance. Output goes to
        /// localStepFileName, while messages name jobOrderFileName.
        /// </summary>
        public bool CreateWFStepFile(JobItem job, IWorkflowStepParameters analysisParams, string jobOrderFileName, string localStepFileName)
        {
            try
            {
                m_analysisParams = analysisParams;
                // The job name doubles as the parameter set name here.
                if (!m_reader.SetParametersBySetName(job.JobName))
                {
                    analysisParams.ErrorMsg = string.Format(Resources.ParameterSetErr, job.JobName, Path.GetFileName(jobOrderFileName));
                    LogErr(analysisParams.ErrorMsg);
                    return false;
                }
                return BuildParamFile(job.JobName, localStepFileName);
            }
            catch (System.Exception ex)
            {
                CreateFileException(ex, jobOrderFileName);
            }
            return false;
        }

        /// <summary>
        /// Creates the WF step file.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="analysisParams">The analysis params.</param>
        /// <param name="jobOrderFileName">Name of the job order file.</param>
        /// <param name="paramSetIndex">Index of the param set.</param>
        /// <returns></returns>
        public bool CreateWFStepFile(JobItem job, IWorkflowStepParameters analysisParams, string jobOrderFileName, int paramSetIndex)
        {
            try
            {
                m_analysisParams = analysisParams;
                // The template has to be loaded before a set can be chosen by index.
                if (!LoadParameters(job.JobParams))
                {
                    return false;
                }

                if (!m_reader.SetParametersByIndex(paramSetIndex))
                {
                    analysisParams.ErrorMsg = string.Format(Resources.ParameterSetErr, paramSetIndex.ToString(), Path.GetFileName(jobOrderFileName));
                    LogErr(analysisParams.ErrorMsg);
                    return false;
                }
                return BuildParamFile(job.JobName, jobOrderFileName);
            }
            catch (System.Exception ex)
            {
                CreateFileException(ex, jobOrderFileName);
            }
            return false;
        }

        /// <summary>
        /// Creates the WF step file.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="analysisParams">The analysis params.</param>
        /// <param name="jobOrderFileName">Name of the job order file.</param>
        /// <param name="paramSetName">Name of the param set.</param>
        /// <returns></returns>
        public bool CreateWFStepFile(WFStepParameterReader reader, string jobName, IWorkflowStepParameters analysisParams, string jobOrderFileName, string paramSetName = "")
        {
            try
            {
                m_analysisParams = analysisParams;
                m_reader = reader;
                // With no set name the first set, index 0, is used and reported as "default
                // group".
                if (string.IsNullOrEmpty(paramSetName))
                {
                    if (!m_reader.SetParametersByIndex(0))
                    {
                        analysisParams.ErrorMsg = string.Format(Resources.ParameterSetErr, "default group", Path.GetFileName(jobOrderFileName));
                        LogErr(analysisParams.ErrorMsg);
                        return false;
                    }
                }
                else
                {
                    if (!m_reader.SetParametersBySetName(paramSetName))
                    {
                        analysisParams.ErrorMsg = string.Format(Resources.ParameterSetErr, paramSetName, Path.GetFileName(jobOrderFileName));
                        LogErr(analysisParams.ErrorMsg);
                        return false;
                    }
                }
                return BuildParamFile(jobName, jobOrderFileName);
            }
            catch (System.Exception ex)
            {
                CreateFileException(ex, jobOrderFileName);
            }
            return false;
        }

        /// <summary>
        /// Builds the param file.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="jobOrderFileName">Name of the job order file.</param>
        /// <returns></returns>
        private bool BuildParamFile(string jobName, string jobOrderFileName)
        {
            // Each build starts with no active analysis unless its own WorkflowParams holds one.
            activeAnalysis = string.Empty;
            if (m_analysisParams.WorkflowParams.ContainsKey(ACTIVE_ANALYSIS_KEY))
            {
                activeAnalysis = m_analysisParams.WorkflowParams[ACTIVE_ANALYSIS_KEY];
            }
            if (BuildFile(jobName, jobOrderFileName))
            {
                return true;
            }
            // Appended with +=, so a specific message left by verification or the data source
            // count check stays ahead of the generic one.
            m_analysisParams.ErrorMsg += string.Format(Resources.WFCannotCreateFile, Path.GetFileName(jobOrderFileName), Resources.ContactZensaro);
            LogErr(m_analysisParams.ErrorMsg);
            return false;
        }

        /// <summary>
        /// Creates the file exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="jobOrderFileName">Name of the job order file.</param>
        private void CreateFileException(System.Exception ex, string jobOrderFileName)
        {
            // The logger is resolved lazily on first use, here and in LogErr.
            if (Object.Equals(m_Logger, null))
            {
                m_Logger = DIContainer.Resolve<ILogger>(IxmelorResource.TextLoggerKey);
            }
            string sMsg = string.Format(IxmelorResource.LogFormat, MethodInfo.GetCurrentMethod().Name, ex.Message, ex.Source, ex.StackTrace);
            m_Logger.Write(sMsg, Category.Error, Severity.Error);
            // Replaces any earlier ErrorMsg with the exception text followed by the generic
            // message.
            m_analysisParams.ErrorMsg = ex.Message + string.Format(Resources.WFCannotCreateFile, Path.GetFileName(jobOrderFileName), Resources.ContactZensaro);
        }

        /// <summary>
        /// Logs the err.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private void LogErr(string msg)
        {
            if (Object.Equals(m_Logger, null))
            {
                m_Logger = DIContainer.Resolve<ILogger>(IxmelorResource.TextLoggerKey);
            }
            string sMsg = string.Format(IxmelorResource.LogFormat, MethodInfo.GetCurrentMethod().Name, msg, string.Empty, string.Empty);
            m_Logger.Write(sMsg, Category.Error, Severity.Error);
        }

        /// <summary>
        /// Reads the workflow step template parameter file
        /// </summary>
        /// <param name="templateName">The template file name including path.</param>
        /// <returns></returns>
        public bool LoadParameters(string templateName)
        {
            // A new reader each time, so a set chosen on an earlier reader does not carry over.
            m_reader = new WFStepParameterReader();
            if (m_reader.Load(templateName))
            {
                return true;
            }

            m_analysisParams.ErrorMsg = string.Format(Resources.WFParameterFileError, Resources.ContactZensaro);
            LogErr(m_analysisParams.ErrorMsg);
            return false;

        }

        /// <summary>
        /// Builds the file.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="wfParamFileName">Name of the wf param file.</param>
        protected virtual bool BuildFile(string jobName, string wfParamFileName)
        {
            // Close runs whether writing the records succeeded, failed or threw, so records written
            // before a failing parameter stay in the file and a throw does not leave it open.
            bool bSuccess = true;
            m_writer = new WFStepParamsWriter();
            m_writer.OpenWFStepFile(wfParamFileName);
            m_writer.WriteHeaderSections(jobName, string.Empty);
            try
            {
                bSuccess = WriteParameterRecords();
            }
            finally
            {
                m_writer.CloseWFStepFile();
            }
            return bSuccess;
        }

        /// <summary>
        /// Writes the parameter records defined in the input parameter file.
        /// </summary>
        /// <returns></returns>
        protected bool WriteParameterRecords()
        {
            bool bSuccess = true;
            // Parameters are processed in reader order and the loop stops at the first failure.
            // Later parameters are then not written at all.
            foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> parameter in m_reader.Parameters)
            {
                bSuccess = ProcessParameter(parameter);
                if (!bSuccess)
                {
                    break;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Processes one parameter defined in the input parameter file and writes its records.
        /// </summary>
        /// <returns></returns>
        protected bool ProcessParameter(KeyValuePair<string, List<KeyValuePair<string, string>>> parameter)
        {
            // Filtering applies only when an active analysis is set. With none, every parameter is
            // written.
            if (!string.IsNullOrEmpty(activeAnalysis) && !IncludeThisParam(parameter.Value))
            {
                return true;
            }

            List<ParamInstruction> instructionList = new List<ParamInstruction>();
            bool bIsDataSource = false;
            // Each entry becomes one attribute. An entry keyed "analysis" is parsed and written
            // like any other.
            foreach (KeyValuePair<string, string> parameterValue in parameter.Value)
            {
                ParamInstruction paramInstruction = new ParamInstruction();
                paramInstruction.key = parameterValue.Key;
                //Trim instructions.
                if (!ParseParameterValue(parameterValue.Value, ref paramInstruction))
                {
                    return false;
                }

                //Translate identifiers to values.
                if (!InstructionIsValid(ref paramInstruction))
                {
                    return false;
                }
                instructionList.Add(paramInstruction);
                // One data source entry, required or optional, is enough to switch the whole
                // parameter to one record per data source index.
                if (paramInstruction.isDataSource || paramInstruction.isOptDataSource)
                {
                    bIsDataSource = true;
                }
            }

            if (bIsDataSource)
            {
                return WriteDataSourceParameterRecord(parameter.Key, instructionList);
            }
            else
            {
                return WriteSingleParameterRecord(parameter.Key, instructionList);
            }
        }

        /// <summary>
        /// The first entry keyed "analysis" decides. A parameter with no such entry is always
        /// included. Only reached when activeAnalysis is non-empty, which implies WorkflowParams
        /// held the key when the build began.
        /// </summary>
        protected bool IncludeThisParam(List<KeyValuePair<string, string>> values)
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                if (pair.Key == ACTIVE_ANALYSIS_KEY)
                {
                     return (pair.Value == m_analysisParams.WorkflowParams[ACTIVE_ANALYSIS_KEY]);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the single attribute record.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="instructionList">The instruction list.</param>
        /// <returns></returns>
        protected bool WriteSingleParameterRecord(string key, List<ParamInstruction> instructionList)
        {
            string szValue = string.Empty;
            List<KeyValuePair<string, string>> paramAttributes = new List<KeyValuePair<string, string>>();
            foreach (ParamInstruction instruction in instructionList)
            {
                // With a folder, only the file name of the value is kept. Example: folder C:\out
                // and value D:\in\a.txt give C:\out\a.txt.
                if (!string.IsNullOrEmpty(instruction.folder))
                {
                    szValue = Path.Combine(instruction.folder, Path.GetFileName(instruction.paramValue));
                }
                else
                {
                    szValue = instruction.paramValue;
                }
                // Verification checks that a file exists at the final path. A folder alone fails.
                if (instruction.verify)
                {
                    if (!DirectoryVerification(szValue))
                    {
                        return false;
                    }
                }
                paramAttributes.Add(new KeyValuePair<string, string>(instruction.key, szValue));
            }
            m_writer.WriteParamAndAttributes(key, paramAttributes);
            return true;
        }

        /// <summary>
        /// Writes one record per data source entry.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="instructionList">The instruction list.</param>
        /// <returns></returns>
        protected bool WriteDataSourceParameterRecord(string key, List<ParamInstruction> instructionList)
        {
            string szValue = string.Empty;
            int recCount = 0;
            // Every data source list used by this parameter must have the same length. That length
            // is the number of records.
            if (!GetDataSourceCount(instructionList, ref recCount))
            {
                return false;
            }
            bool bWriteRec = false;
            for (int i = 0; i < recCount; i++)
            {
                // A record is written only if it uses a required data source or an optional one
                // with a non-empty entry. Example: a single optional list ["a", "", "b"] gives two
                // records.
                bWriteRec = false;
                List<KeyValuePair<string, string>> paramAttributes = new List<KeyValuePair<string, string>>();
                foreach (ParamInstruction instruction in instructionList)
                {
                    // Non data source instructions repeat the same value in every record.
                    szValue = instruction.paramValue;
                    if (instruction.isDataSource)
                    {
                        szValue = m_analysisParams.DataSource[instruction.paramValue][i];
                        bWriteRec = true;
                    }
                    if (instruction.isOptDataSource)
                    {
                        szValue = m_analysisParams.DataSource[instruction.paramValue][i];
                        if (!string.IsNullOrEmpty(szValue))
                        {
                            bWriteRec = true;
                        }
                    }
                   
                    // Empty optional entries are left empty rather than turned into the folder
                    // path.
                    if (!string.IsNullOrEmpty(instruction.folder) && !string.IsNullOrEmpty(szValue))
                    {
                        szValue = Path.Combine(instruction.folder, Path.GetFileName(szValue));
                    }
                    // Verification also runs on an empty optional entry, and File.Exists fails on
                    // an empty path. Combining verify with an optional source therefore fails on
                    // any gap.
                    if (instruction.verify)
                    {
                        if (!DirectoryVerification(szValue))
                        {
                            return false;
                        }
                    }
                    paramAttributes.Add(new KeyValuePair<string, string>(instruction.key, szValue));
                }
                if (bWriteRec)
                {
                    m_writer.WriteParamAndAttributes(key, paramAttributes);
                }
            }
            return true;
        }

        /// <summary>
        /// Only sets ErrorMsg and does not log. BuildParamFile appends its own message and logs
        /// both.
        /// </summary>
        protected bool DirectoryVerification(string value)
        {
            if (!File.Exists(value))
            {
                m_analysisParams.ErrorMsg = string.Format(Resources.FileVerificationErr, value);
                return false;
            }
            return true;
        }

        protected bool GetDataSourceCount(List<ParamInstruction> instructionList, ref int count)
        {
            // -1 marks "no list seen yet". Callers only reach here with at least one data source
            // instruction, so a successful return gives a count of 0 or more.
            count = -1;
            foreach (ParamInstruction instruction in instructionList)
            {
                if (instruction.isDataSource || instruction.isOptDataSource)
                {
                    if (count == -1)
                    {
                        count = m_analysisParams.DataSource[instruction.paramValue].Count;
                    }
                    else if (count != m_analysisParams.DataSource[instruction.paramValue].Count)
                    {
                        m_analysisParams.ErrorMsg = Resources.DataSourceCountError;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Parses the parameter value.
        /// </summary>
        /// <param name="value">The instruction string.</param>
        /// <param name="instruction">The instruction.</param>
        /// <returns></returns>
        protected bool ParseParameterValue(string value, ref ParamInstruction instruction)
        {
            // Splitting on ']' leaves each directive with its opening '[' and no closing bracket.
            // Example: "[X][Y]name" gives "[X", "[Y" and "name".
            string[] directives = value.Split(']');
            int iIndex;

            foreach (string directive in directives)
            {
                //Is this a directive or value?
                iIndex = directive.IndexOf('[');
                // Only pieces that start with '[' are directives. A '[' later in a piece makes the
                // whole piece a value.
                if (iIndex == 0)
                {
                    // Matching uses Contains, so the order of checks decides which key wins. The
                    // optional key is tested before the required one.
                    if (directive.Contains(Resources.WFOptDataSourceKey))
                    {
                        instruction.isOptDataSource = true; //Just a boolean operator no info.
                        continue;
                    }
                    if (directive.Contains(Resources.WFDataSourceKey))
                    {
                        instruction.isDataSource = true; //Just a boolean operator no info.
                        continue;
                    }
                    if (directive.Contains(Resources.WFStepParamKey))
                    {
                        instruction.isWfStepParam = true; //Just a boolean operator no info.
                        continue;
                    }
                    if (directive.Contains(Resources.WF_PathKey))
                    {
                        // Drops the leading '[' so the stored folder is the bare token name that
                        // GetPath expects.
                        instruction.folder = directive.Substring(1, directive.Length - 1);
                        continue;
                    }
                    if (directive.Contains(Resources.WF_VerifyKey))
                    {
                        instruction.verify = true; //Just a boolean operator no info.
                        continue;
                    }
                    else
                    {
                        // A bracketed directive that matches no known key rejects the whole
                        // parameter.
                        return false;
                    }
                }
                // Every value piece overwrites paramValue, so the last one wins. That includes the
                // empty piece left after a trailing ']'.
                if (directive.StartsWith("\\"))
                {
                    instruction.paramValue = directive.Substring(1);
                }
                else
                {
                    instruction.paramValue = directive;
                }
            }
            return true;
        }

        /// <summary>
        /// Makes sure the instruction is valid.
        /// </summary>
        /// <param name="instruction">The instruction.</param>
        /// <returns></returns>
        protected bool InstructionIsValid(ref ParamInstruction instruction)
        {
            string szBuffer = string.Empty;

            // A required data source cannot also be optional or a step parameter. An optional data
            // source may still be a step parameter.
            if (instruction.isDataSource)
            {
                if (instruction.isWfStepParam || instruction.isOptDataSource)
                {
                    return false;
                }
            }
            if (instruction.isWfStepParam)
            {
                if (!GetParameterValue(instruction.paramValue, ref szBuffer))
                {
                    return false;
                }
                // The name is replaced with its resolved value. The data source check below and
                // later lookups use this same field.
                instruction.paramValue = szBuffer;
            }

            if (instruction.isDataSource || instruction.isOptDataSource)
            {
                // Checked after the step parameter lookup, so that lookup may supply the data
                // source name.
                if (!m_analysisParams.DataSource.ContainsKey(instruction.paramValue))
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(instruction.folder))
            {
                // An unknown token, or a known token whose folder is empty, fails the instruction.
                if (!GetWFStepPath(instruction.folder, ref szBuffer))
                {
                    return false;
                }
                instruction.folder = szBuffer;
            }
            return true;
        }

        /// <summary>
        /// Gets the param value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value to be returned.</param>
        /// <returns></returns>
        protected bool GetParameterValue(string key, ref string value)
        {
            value = string.Empty;
            bool bSuccess = false;
            // AptAnalysisParams takes precedence over WorkflowParams when both hold the key.
            // Missing from both returns false with an empty value.
            if (m_analysisParams.AptAnalysisParams.ContainsKey(key))
            {
                value = m_analysisParams.AptAnalysisParams[key];
                bSuccess = true;
            }
            else
            {
                if (m_analysisParams.WorkflowParams.ContainsKey(key))
                {
                    value = m_analysisParams.WorkflowParams[key];
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        protected bool GetWFStepPath(string value, ref string paramString)
        {
            paramString = m_analysisParams.GetPath(value);
            return !String.IsNullOrEmpty(paramString);
        }
    }

    /// <summary>
    /// One parsed template entry. Flags come from bracketed directives, and paramValue and folder
    /// are replaced by resolved values during validation.
    /// </summary>
    public class ParamInstruction
    {
        public bool isDataSource = false;
        public bool isOptDataSource = false;
        public bool isWfStepParam = false;
        public bool verify = false;
        public string key = string.Empty;
        public string folder = string.Empty;
        public string paramValue = string.Empty;
    }
}

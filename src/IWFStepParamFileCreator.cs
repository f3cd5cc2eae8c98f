/*
 * Declares four overloads that each report success as a bool and differ in how the template and
 * its parameter set are supplied: from a job alone, with a second file name, with a set index, or
 * from an already loaded reader with an optional set name.
 */
namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Builds a workflow step parameter file from a template of instructions.
    /// </summary>
    public interface IWFStepParamFileCreator
    {
        bool CreateWFStepFile(JobItem job, IWorkflowStepParameters analysisParams, string jobOrderFileName);
        bool CreateWFStepFile(JobItem job, IWorkflowStepParameters analysisParams, string jobOrderFileName, string localStepFileName);
        bool CreateWFStepFile(JobItem job, IWorkflowStepParameters analysisParams, string jobOrderFileName, int paramSetIndex);
        bool CreateWFStepFile(WFStepParameterReader reader, string jobName, IWorkflowStepParameters analysisParams, string jobOrderFileName, string paramSetName = "");
    }
}

using System.Collections.Generic;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// The analysis parameters a workflow step parameter file is built from.
    /// </summary>
    public interface IWorkflowStepParameters
    {
        Dictionary<string, List<string>> DataSource { get; }
        Dictionary<string, string> AptAnalysisParams { get; }
        Dictionary<string, string> WorkflowParams { get; }
        string ErrorMsg { get; set; }
        string GetPath(string path);
    }
}

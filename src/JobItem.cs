namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// One job: JobParams is the template file's path, JobName the step type written to the
    /// header (and, for one overload, the parameter set's name).
    /// </summary>
    public class JobItem
    {
        public string JobName { get; set; }
        public string JobParams { get; set; }
    }
}

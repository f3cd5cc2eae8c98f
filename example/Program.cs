/*
 * Builds a workflow step parameter file from a template path and an output path, with any further
 * arguments as the CelFiles entries, then prints the written file or the error message.
 */
using System;
using System.IO;
using System.Linq;
using Zensaro.WorkflowFramework;

// Usage: dotnet run --project example -- TEMPLATE OUTPUT [CEL file...]
if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- TEMPLATE OUTPUT [CEL file...]");
    return 1;
}
WFStepParams analysisParams = new WFStepParams
{
    LibraryPath = Path.GetDirectoryName(Path.GetFullPath(args[0])),
    OutputFolder = Path.GetDirectoryName(Path.GetFullPath(args[1]))
};
analysisParams.DataSource["CelFiles"] = args.Skip(2).ToList();
JobItem job = new JobItem { JobName = "Genotyping", JobParams = args[0] };
// On failure the creator returns false and fills ErrorMsg, so the process exits with 1 instead of
// reading an output file that may not exist.
if (!new CreateWFStepParamFile().CreateWFStepFile(job, analysisParams, args[1]))
{
    Console.WriteLine(analysisParams.ErrorMsg);
    return 1;
}
Console.WriteLine(File.ReadAllText(args[1]));
return 0;

/*
 * Checks CreateWFStepParamFile end to end on real files. Each test writes a template into a
 * private temp folder, builds out.xml from it and reads back the records of the output's
 * ParameterSet. The tests cover how attribute tokens expand, how user input is looked up, how a
 * parameter set is chosen, how the analysis filter behaves, and which messages failures leave in
 * ErrorMsg and on standard error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Zensaro.WorkflowFramework.Tests
{
    public class CreateWFStepParamFileTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder; nothing
        /// here deletes it.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        private string OutFile { get { return Path.Combine(dir, "out.xml"); } }

        /// <summary>
        /// Every call writes the same template.xml, so a later call replaces the earlier template;
        /// the root type is always geno, while the header type comes from JobName.
        /// </summary>
        private string Template(string body)
        {
            string path = Path.Combine(dir, "template.xml");
            File.WriteAllText(path, "<Template type=\"geno\">" + body + "</Template>");
            return path;
        }

        /// <summary>
        /// Two CelFiles entries, so a [DATA_SOURCE]CelFiles attribute expands to two records.
        /// </summary>
        private WFStepParams Params()
        {
            WFStepParams p = new WFStepParams { LibraryPath = dir };
            p.DataSource["CelFiles"] = new List<string> { "in/a.CEL", "in/b.CEL" };
            return p;
        }

        private bool Create(string body, WFStepParams p)
        {
            return new CreateWFStepParamFile().CreateWFStepFile(new JobItem { JobName = "J", JobParams = Template(body) }, p, OutFile);
        }

        /// <summary>
        /// Reads only the children of the ParameterSet directly under the output root.
        /// </summary>
        private List<XElement> Records()
        {
            return XElement.Load(OutFile).Element("ParameterSet").Elements().ToList();
        }

        [Fact]
        public void BuildsTheStepFileFromTheFirstSet()
        {
            // An empty file is enough for the [VERIFY] existence check to pass.
            File.WriteAllText(Path.Combine(dir, "lib.txt"), "");
            // The Cel record expands once per CelFiles entry (a, then b), while Lib gets the
            // library folder joined with lib.txt.
            string template = Template("<ParameterSet name=\"S\"><Cel file=\"[DATA_SOURCE]CelFiles\" />" +
                "<Lib file=\"[LIBRARY_PATH][VERIFY]lib.txt\" level=\"[USER_INPUT]level\" mode=\"[USER_INPUT]mode\" /></ParameterSet>");
            WFStepParams p = Params();
            p.AptAnalysisParams["level"] = "3";
            // level is set in both dictionaries to show which one wins; mode exists only in
            // WorkflowParams, so it shows the fallback.
            p.WorkflowParams["level"] = "9";
            p.WorkflowParams["mode"] = "fast";

            Assert.True(new CreateWFStepParamFile().CreateWFStepFile(new JobItem { JobName = "Geno", JobParams = template }, p, OutFile), p.ErrorMsg);

            XElement root = XElement.Load(OutFile);
            Assert.Equal("WorkflowStepParameters", root.Name.LocalName);
            Assert.Equal("Geno", (string)root.Attribute("type"));
            List<XElement> records = Records();
            // Records keep template order, with each expanded record repeated in place.
            Assert.Equal(new[] { "Cel", "Cel", "Lib" }, records.Select(r => r.Name.LocalName));
            Assert.Equal(new[] { "in/a.CEL", "in/b.CEL" }, records.Take(2).Select(r => (string)r.Attribute("file")));
            // The prefix is joined as a path, as Path.Combine would join it.
            Assert.Equal(Path.Combine(dir, "lib.txt"), (string)records[2].Attribute("file"));
            // AptAnalysisParams is asked before WorkflowParams.
            Assert.Equal("3", (string)records[2].Attribute("level"));
            Assert.Equal("fast", (string)records[2].Attribute("mode"));
        }

        [Fact]
        public void OptionalDataSourceNamedByUserInputSkipsEmptyEntries()
        {
            WFStepParams p = Params();
            p.WorkflowParams["reportSource"] = "reports";
            // The user input resolves to reports, which names the data source; the empty entry
            // yields no record, so three entries become two records.
            p.DataSource["reports"] = new List<string> { "r1.txt", "", "r3.txt" };

            Assert.True(Create("<ParameterSet name=\"S\"><Report file=\"[OPTIONAL_DATA_SOURCE][USER_INPUT]reportSource\" /></ParameterSet>", p), p.ErrorMsg);
            Assert.Equal(new[] { "r1.txt", "r3.txt" }, Records().Select(r => (string)r.Attribute("file")));
        }

        [Fact]
        public void SetsAreChosenBesideOtherFirstLevelNodes()
        {
            // The Info node sits before the sets, yet index 1 still picks T, so only ParameterSet
            // nodes are counted.
            string template = Template("<Info version=\"2\" /><ParameterSet name=\"S\"><Cel file=\"a.cel\" /></ParameterSet>" +
                "<ParameterSet name=\"T\"><Cel file=\"b.cel\" /></ParameterSet>");
            JobItem job = new JobItem { JobName = "J", JobParams = template };
            CreateWFStepParamFile creator = new CreateWFStepParamFile();

            Assert.True(creator.CreateWFStepFile(job, Params(), OutFile));
            Assert.Equal("a.cel", (string)Records().Single().Attribute("file"));
            Assert.True(creator.CreateWFStepFile(job, Params(), OutFile, 1));
            Assert.Equal("b.cel", (string)Records().Single().Attribute("file"));
        }

        [Fact]
        public void BuildsFromALoadedReaderBySetNameOrTheFirstSet()
        {
            WFStepParameterReader reader = new WFStepParameterReader();
            reader.Load(Template("<ParameterSet name=\"S\"><Cel file=\"a.cel\" /></ParameterSet><ParameterSet name=\"T\"><Cel file=\"b.cel\" /></ParameterSet>"));
            CreateWFStepParamFile creator = new CreateWFStepParamFile();

            Assert.True(creator.CreateWFStepFile(reader, "J", Params(), OutFile, "T"));
            Assert.Equal("b.cel", (string)Records().Single().Attribute("file"));
            // With no name the first set is chosen again, even though T was chosen by the previous
            // call.
            Assert.True(creator.CreateWFStepFile(reader, "J", Params(), OutFile));
            Assert.Equal("a.cel", (string)Records().Single().Attribute("file"));
        }

        [Fact]
        public void AnalysisFilterAppliesOnlyToTheBuildThatSetsIt()
        {
            // The set is named after JobName; with analysis set to geno, the Cn record marked copy
            // is dropped.
            string template = Template("<ParameterSet name=\"J\"><Cel file=\"a.cel\" analysis=\"geno\" /><Cn file=\"b.cel\" analysis=\"copy\" /></ParameterSet>");
            JobItem job = new JobItem { JobName = "J", JobParams = template };
            WFStepParams p = Params();
            p.WorkflowParams["analysis"] = "geno";
            CreateWFStepParamFile creator = new CreateWFStepParamFile();

            Assert.True(creator.CreateWFStepFile(job, p, OutFile));
            Assert.Equal(new[] { "Cel" }, Records().Select(r => r.Name.LocalName));
            // The local-file overload reuses the template loaded above; this build sets no analysis.
            p = Params();
            // The fourth argument is the output; order.xml is never created, and the set used is
            // the one named by JobName, as the Z case below shows.
            Assert.True(creator.CreateWFStepFile(job, p, Path.Combine(dir, "order.xml"), OutFile), p.ErrorMsg);
            Assert.Equal(new[] { "Cel", "Cn" }, Records().Select(r => r.Name.LocalName));
        }

        [Fact]
        public void FailuresReturnFalseWithTheMessageAndLogIt()
        {
            // Names only the output file's name, not its path.
            const string cannotCreate = "The workflow step parameter file out.xml could not be created. Please contact Zensaro technical support.";
            TextWriter stderr = Console.Error;
            StringWriter log = new StringWriter();
            // TextLogger writes to standard error, so it is captured here and restored in finally
            // even when an assertion throws.
            Console.SetError(log);
            try
            {
                WFStepParams p = Params();
                // A missing template fails before any output; the log names the missing file.
                Assert.False(new CreateWFStepParamFile().CreateWFStepFile(new JobItem { JobName = "J", JobParams = Path.Combine(dir, "none.xml") }, p, OutFile));
                Assert.EndsWith(cannotCreate, p.ErrorMsg);
                Assert.Contains("none.xml", log.ToString());

                p = Params();
                Assert.False(Create("<ParameterSet name=\"S\"><Lib file=\"[LIBRARY_PATH][VERIFY]missing.txt\" /></ParameterSet>", p));
                // The specific message comes first, joined to the general one with no separator.
                Assert.Equal("The file " + Path.Combine(dir, "missing.txt") + " does not exist." + cannotCreate, p.ErrorMsg);
                Assert.Contains(p.ErrorMsg, log.ToString());

                p = Params();
                p.DataSource["Other"] = new List<string> { "x" };
                // One record draws on sources with two entries and one entry, which cannot be
                // paired.
                Assert.False(Create("<ParameterSet name=\"S\"><Cel a=\"[DATA_SOURCE]CelFiles\" b=\"[DATA_SOURCE]Other\" /></ParameterSet>", p));
                Assert.Equal("The data sources of one parameter do not hold the same number of entries." + cannotCreate, p.ErrorMsg);

                // An unknown token and an unknown source both leave only the general message.
                foreach (string entry in new[] { "[UNKNOWN]x", "[DATA_SOURCE]NoSuchSource" })
                {
                    p = Params();
                    Assert.False(Create("<ParameterSet name=\"S\"><Cel file=\"" + entry + "\" /></ParameterSet>", p));
                    Assert.Equal(cannotCreate, p.ErrorMsg);
                }

                CreateWFStepParamFile creator = new CreateWFStepParamFile();
                p = Params();
                // The template has one set, so index 1 is out of range; this message is not
                // followed by the general one.
                Assert.False(creator.CreateWFStepFile(new JobItem { JobName = "J", JobParams = Template("<ParameterSet name=\"S\" />") }, p, OutFile, 1));
                Assert.Equal("The parameter set 1 could not be found in out.xml.", p.ErrorMsg);
                // The reused creator searches the template loaded by the previous call, which
                // holds only S, so Z is not found.
                Assert.False(creator.CreateWFStepFile(new JobItem { JobName = "Z" }, p, OutFile, OutFile));
                Assert.Equal("The parameter set Z could not be found in out.xml.", p.ErrorMsg);
                Assert.Contains(p.ErrorMsg, log.ToString());
            }
            finally
            {
                Console.SetError(stderr);
            }
        }
    }
}

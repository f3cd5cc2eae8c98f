using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Zensaro.WorkflowFramework.Tests
{
    public class CreateWFStepParamFileTests
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        private string Template(string body)
        {
            string path = Path.Combine(dir, "template.xml");
            File.WriteAllText(path, "<Template type=\"geno\">" + body + "</Template>");
            return path;
        }

        private WFStepParams Params()
        {
            WFStepParams p = new WFStepParams { LibraryPath = dir };
            p.DataSource["CelFiles"] = new List<string> { "in/a.CEL", "in/b.CEL" };
            return p;
        }

        private List<XElement> Records(string file)
        {
            return XElement.Load(file).Element("ParameterSet").Elements().ToList();
        }

        [Fact]
        public void BuildsTheStepFileFromTheFirstSet()
        {
            File.WriteAllText(Path.Combine(dir, "lib.txt"), "");
            string template = Template("<ParameterSet name=\"S\"><Cel file=\"[DATA_SOURCE]CelFiles\" />" +
                "<Lib file=\"[LIBRARY_PATH][VERIFY]lib.txt\" level=\"[USER_INPUT]level\" /></ParameterSet>");
            WFStepParams p = Params();
            p.WorkflowParams["level"] = "3";
            string outFile = Path.Combine(dir, "out.xml");

            Assert.True(new CreateWFStepParamFile().CreateWFStepFile(new JobItem { JobName = "Geno", JobParams = template }, p, outFile), p.ErrorMsg);

            XElement root = XElement.Load(outFile);
            Assert.Equal("WorkflowStepParameters", root.Name.LocalName);
            Assert.Equal("Geno", (string)root.Attribute("type"));
            List<XElement> records = Records(outFile);
            Assert.Equal(new[] { "Cel", "Cel", "Lib" }, records.Select(r => r.Name.LocalName));
            Assert.Equal(new[] { "in/a.CEL", "in/b.CEL" }, records.Take(2).Select(r => (string)r.Attribute("file")));
            Assert.Equal(Path.Combine(dir, "lib.txt"), (string)records[2].Attribute("file"));
            Assert.Equal("3", (string)records[2].Attribute("level"));
        }

        [Fact]
        public void OptionalDataSourceNamedByUserInputSkipsEmptyEntries()
        {
            string template = Template("<ParameterSet name=\"S\"><Report file=\"[OPTIONAL_DATA_SOURCE][USER_INPUT]reportSource\" /></ParameterSet>");
            WFStepParams p = Params();
            p.WorkflowParams["reportSource"] = "reports";
            p.DataSource["reports"] = new List<string> { "r1.txt", "", "r3.txt" };
            string outFile = Path.Combine(dir, "out.xml");

            Assert.True(new CreateWFStepParamFile().CreateWFStepFile(new JobItem { JobName = "J", JobParams = template }, p, outFile), p.ErrorMsg);
            Assert.Equal(new[] { "r1.txt", "r3.txt" }, Records(outFile).Select(r => (string)r.Attribute("file")));
        }

        [Fact]
        public void SetsAreChosenBesideOtherFirstLevelNodes()
        {
            string template = Template("<Info version=\"2\" /><ParameterSet name=\"S\"><Cel file=\"a.cel\" /></ParameterSet>" +
                "<ParameterSet name=\"T\"><Cel file=\"b.cel\" /></ParameterSet>");
            JobItem job = new JobItem { JobName = "J", JobParams = template };
            string outFile = Path.Combine(dir, "out.xml");
            CreateWFStepParamFile creator = new CreateWFStepParamFile();

            Assert.True(creator.CreateWFStepFile(job, Params(), outFile));
            Assert.Equal("a.cel", (string)Records(outFile).Single().Attribute("file"));
            Assert.True(creator.CreateWFStepFile(job, Params(), outFile, 1));
            Assert.Equal("b.cel", (string)Records(outFile).Single().Attribute("file"));
        }

        [Fact]
        public void AnalysisFilterAppliesOnlyToTheBuildThatSetsIt()
        {
            string template = Template("<ParameterSet name=\"J\"><Cel file=\"a.cel\" analysis=\"geno\" /><Cn file=\"b.cel\" analysis=\"copy\" /></ParameterSet>");
            JobItem job = new JobItem { JobName = "J", JobParams = template };
            WFStepParams p = Params();
            p.WorkflowParams["analysis"] = "geno";
            string outFile = Path.Combine(dir, "out.xml");
            CreateWFStepParamFile creator = new CreateWFStepParamFile();

            Assert.True(creator.CreateWFStepFile(job, p, outFile));
            Assert.Equal(new[] { "Cel" }, Records(outFile).Select(r => r.Name.LocalName));
            p = Params();
            Assert.True(creator.CreateWFStepFile(job, p, Path.Combine(dir, "order.xml"), outFile), p.ErrorMsg);
            Assert.Equal(new[] { "Cel", "Cn" }, Records(outFile).Select(r => r.Name.LocalName));
        }
    }
}

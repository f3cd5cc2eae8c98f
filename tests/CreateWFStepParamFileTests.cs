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
    }
}

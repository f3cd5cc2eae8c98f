/*
 * Exercises the pieces the creator is built from. WFStepParameterReader loads a template and
 * answers queries against its current parameter set, which can be switched by name or index.
 * WFStepParamsWriter writes the header and the parameter records. WFStepParams maps path names to
 * its folders and deep-copies its dictionaries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Zensaro.WorkflowFramework.Tests
{
    public class WFStepFileTests
    {
        private readonly string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "step.xml");

        [Fact]
        public void ReaderGivesTheValuesOfTheChosenSet()
        {
            // Set S has two Cel records, only the first with an id, plus a Protocol whose child
            // holds text; set T has one Cel.
            File.WriteAllText(file, "<Template type=\"geno\" version=\"2\"><ParameterSet name=\"S\" date=\"d1\">" +
                "<Cel file=\"a.cel\" id=\"1\" /><Cel file=\"b.cel\" /><Protocol><Map>m.txt</Map></Protocol></ParameterSet>" +
                "<ParameterSet name=\"T\"><Cel file=\"c.cel\" /></ParameterSet></Template>");
            WFStepParameterReader reader = new WFStepParameterReader();

            // After loading, the current set is the first one, S.
            Assert.True(reader.Load(file));
            // The template value comes from the root's attributes, and the set value from the
            // current set's attributes.
            Assert.Equal(new[] { "2" }, reader.GetTemplateInfoValue("version"));
            Assert.Equal(new[] { "d1" }, reader.GetParameterSetValue("date"));
            // One value for each matching element, in document order.
            Assert.Equal(new[] { "a.cel", "b.cel" }, reader.GetAttributeValue("Cel", "file"));
            // Only the first Cel has an id, so one record comes back, and its first pair is file.
            Assert.Equal("a.cel", reader.GetAllParametersWithAttribute("Cel", "id").Single()[0].Value);
            // Child elements come back as name and text pairs.
            Assert.Equal(new KeyValuePair<string, string>("Map", "m.txt"), reader.GetParameters("Protocol").Single().Single());
            Assert.True(reader.SetParametersBySetName("T"));
            Assert.Equal(new[] { "c.cel" }, reader.GetAttributeValue("Cel", "file"));
            // Index 0 switches back to S, as the date shows.
            Assert.True(reader.SetParametersByIndex(0));
            Assert.Equal(new[] { "d1" }, reader.GetParameterSetValue("date"));
            Assert.False(reader.SetParametersBySetName("Z"));
            // Only indexes 0 and 1 exist in this two-set template.
            Assert.False(reader.SetParametersByIndex(2));
        }

        [Fact]
        public void WriterWritesTheHeaderAndTheParameters()
        {
            WFStepParamsWriter writer = new WFStepParamsWriter();
            Assert.True(writer.OpenWFStepFile(file));
            // Type goes on the root, the GUID on ParameterFile, and the executable on its
            // ParameterSet.
            writer.WriteHeaderSections("Geno", "apt.exe", "file-guid");
            writer.WriteParamAndAttribute("Lib", new KeyValuePair<string, string>("file", "lib.txt"));
            // Attributes are written in list order.
            writer.WriteParamAndAttributes("Cel", new List<KeyValuePair<string, string>> { new("file", "a.cel"), new("id", "1") });
            writer.WriteParamAndControls("Protocol", new List<KeyValuePair<string, string>> { new("Map", "m.txt") });
            writer.WriteStartElement("Group");
            writer.WriteEndElement();
            // The file is read only after it is closed.
            writer.CloseWFStepFile();

            XElement root = XElement.Load(file);
            Assert.Equal("Geno", (string)root.Attribute("type"));
            XElement paramFile = root.Element("ParameterFile");
            Assert.Equal("file-guid", (string)paramFile.Attribute("GUID"));
            XElement set = paramFile.Element("ParameterSet");
            Assert.Equal("apt.exe", (string)set.Attribute("executable"));
            // Records appear in the order they were written, and the empty Group stays an empty
            // element.
            Assert.Equal("<Lib file=\"lib.txt\" /><Cel file=\"a.cel\" id=\"1\" /><Protocol><Map>m.txt</Map></Protocol><Group />",
                string.Concat(set.Elements().Select(e => e.ToString(SaveOptions.DisableFormatting))));

            // With the flag, the ParameterFile node takes the header's own GUID.
            writer = new WFStepParamsWriter();
            writer.OpenWFStepFile(file);
            // An empty executable still produces the ParameterSet node.
            writer.WriteHeaderSections("Geno", string.Empty, true);
            writer.CloseWFStepFile();
            root = XElement.Load(file);
            Assert.Equal((string)root.Attribute("GUID"), (string)root.Element("ParameterFile").Attribute("GUID"));
            Assert.NotNull(root.Element("ParameterFile").Element("ParameterSet"));
        }

        [Fact]
        public void StepParamsMapPathNamesAndDeepCopySharesNothing()
        {
            WFStepParams p = new WFStepParams { LibraryPath = "lib", WorkflowFolder = "wf", OutputFolder = "out", TempFolder = "tmp", LogPath = "log" };
            // OUTPUT_PATH and DESTINATION_PATH both map to OutputFolder, while SOURCE_PATH gives
            // an empty string when nothing backs it.
            Assert.Equal(new[] { "lib", "wf", "out", "out", "tmp", "log", "" },
                new[] { "LIBRARY_PATH", "WORKFLOW_PATH", "OUTPUT_PATH", "DESTINATION_PATH", "TEMP_PATH", "LOG_PATH", "SOURCE_PATH" }.Select(p.GetPath));

            p.DataSource["CelFiles"] = new List<string> { "a.CEL" };
            p.WorkflowParams["k"] = "v";
            // The copy gets its own lists and dictionaries, so adding an entry or replacing a
            // value leaves the original unchanged, while the path fields carry over.
            WFStepParams copy = p.DeepCopy();
            copy.DataSource["CelFiles"].Add("b.CEL");
            copy.WorkflowParams["k"] = "w";
            Assert.Equal(new[] { "a.CEL" }, p.DataSource["CelFiles"]);
            Assert.Equal("v", p.WorkflowParams["k"]);
            Assert.Equal("lib", copy.GetPath("LIBRARY_PATH"));
        }
    }
}

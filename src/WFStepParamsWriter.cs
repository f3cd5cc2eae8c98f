/*
 * Writes one parameter XML file through a single XmlTextWriter. OpenWFStepFile creates the writer
 * and the XML declaration. The header methods then open a step node, an optional parameter-file
 * node and a parameter-set node, leaving all of them open. The Write* methods add elements or
 * attributes inside whichever element is currently open, and CloseWFStepFile ends the elements and
 * the document and flushes to disk. Calls must come in that order, because attributes can only be
 * written while an element's start tag is still open.
 */
#region usings
using System;
using System.Collections.Generic;
using System.Text;

using System.Reflection;
using System.Xml;
using Utilities;

using Zensaro.WorkflowFramework.Properties;
using Zensaro.Core.Common;
#endregion

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// each instance of the class will generate one wstep file 
    /// </summary>
    public class WFStepParamsWriter
    {
        public XmlTextWriter m_writer;

        ILogger m_Logger;

        /// <summary>
        /// Set by every WriteHeaderSections overload so that CloseWFStepFile knows header elements
        /// are still open.
        /// </summary>
        bool m_headerSectionsWritten = false;
        /// <summary>
        /// Assigned by WriteParamAndAttributes or WriteParamAndControls right before
        /// WriteParamAndContents runs, so each list entry becomes either an attribute of the new
        /// element or a child element.
        /// </summary>
        WriteParameterContent WriteParamContent;

        delegate void WriteParameterContent(string key, string value);

        #region private methods

        /// <summary>
        /// The logger is resolved lazily, only when an error has to be logged.
        /// </summary>
        private void EnsureLogger()
        {
            // Create an ILogger
            if (Object.Equals(m_Logger, null))
                m_Logger = DIContainer.Resolve<ILogger>(IxmelorResource.TextLoggerKey);
        }

        #endregion 
        #region public methods
        /// <summary>
        /// create a wstep file writer
        /// </summary>
        /// <param name="wfStepFileName"></param>
        /// <returns></returns>
        public bool OpenWFStepFile(string wfStepFileName)
        {
            try
            {
                m_writer = new XmlTextWriter(wfStepFileName, Encoding.UTF8) { Formatting = Formatting.Indented };
                
                //write intial block of this wstep file
                m_writer.WriteStartDocument();
                return true;
            }
            catch (System.Exception e)
            {
                EnsureLogger();
                string logMsg = string.Format(IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, e.Message,
                    e.Source, e.StackTrace);
                m_Logger.Write(logMsg, Category.Error, Severity.Error);
                // The rethrow keeps only the message, so the original exception type and stack
                // trace appear only in the log entry.
                throw new Exception(e.Message);
            }
        }   

        /// <summary>
        /// close wfstepfile writer and generate the file in the disk
        /// </summary>
        public void CloseWFStepFile()
        {
            // The two explicit ends close the innermost open header elements; WriteEndDocument
            // then closes any element still open, such as the step node.
            if(m_headerSectionsWritten)
            {
                m_writer.WriteEndElement();
                m_writer.WriteEndElement();
            }
            
            m_writer.WriteEndDocument();
            m_writer.Flush();
            m_writer.Close();
        }

        public void WriteParamAndAttribute(string paramName, KeyValuePair<string, string> attribute)
        {
            m_writer.WriteStartElement(paramName); //<PhenoData>
            // The attribute is written right after the start tag, while the tag is still open to
            // attributes.
            WriteAttribute(attribute.Key, attribute.Value);  //write attributes to xml tag: GUID="PD1"
            m_writer.WriteEndElement();
        }
        public void WriteParamAndAttributes(string paramName, List<KeyValuePair<string, string>> attributes)
        {
            // Attributes must be written before any child content, which holds here because the
            // element is opened fresh in WriteParamAndContents.
            WriteParamContent = WriteAttribute;
            WriteParamAndContents(paramName, attributes);
        }
        public void WriteParamAndControls(string paramName, List<KeyValuePair<string, string>> controls)
        {
            WriteParamContent = WriteControl;
            WriteParamAndContents(paramName, controls);
        }
        private void WriteParamAndContents(string paramName, List<KeyValuePair<string, string>> values)
        {
            m_writer.WriteStartElement(paramName); //<pd01>
            foreach (KeyValuePair<string, string> content in values)
            {
                WriteParamContent(content.Key, content.Value);
            }
            m_writer.WriteEndElement();
        }
        public void WriteControl(string key, string value)
        {
            m_writer.WriteElementString(key, value);
        }
        public void WriteAttribute(string attributeName, string attributeValue)
        {
            m_writer.WriteStartAttribute(attributeName);
            m_writer.WriteString(attributeValue);
            m_writer.WriteEndAttribute();
        }
        public void WriteStartElement(string name)
        {
            m_writer.WriteStartElement(name);
        }
        public void WriteEndElement()
        {
            m_writer.WriteEndElement();
        }
        public void WriteHeaderSections(string wfStepType, string exeName)
        {
            WriteHeaderSections(wfStepType, exeName, false);
        }
        public void WriteHeaderSections(string wfStepType, string exeName, bool writeParamFileNode)
        {
            m_headerSectionsWritten = true;
            // In this overload, the step node and the parameter-file node share one newly
            // generated GUID.
            string guid = Guid.NewGuid().ToString();
            WriteHeaderNode(wfStepType, guid);

            if (writeParamFileNode)
            {
                WriteParameterFileGuid(guid);
            }

            WriteParameterSet(exeName);
        }
        public void WriteHeaderSections(string wfStepType, string exeName, string guid)
        {
            m_headerSectionsWritten = true;
            // Here the step node gets a fresh GUID, and the caller's guid goes only to the
            // parameter-file node.
            WriteHeaderNode(wfStepType, Guid.NewGuid().ToString());
            WriteParameterFileGuid(guid);
            WriteParameterSet(exeName);
        }
        public void WriteHeaderNode(string joType, string guid)
        {
            // The "o" round-trip format gives local time with its offset, for example
            // 2000-01-01T09:30:00.0000000+02:00.
            string formatContentCreatedOn = String.Format("{0:o}", DateTime.Now);  //ISO 8601
            // This element is left open so the attributes below land on it; later elements nest
            // inside it.
            m_writer.WriteStartElement(Resources.WSPNodeName);
            WriteAttribute(Resources.GuidAttribute, guid);
            WriteAttribute(Resources.TypeAttribute, joType);
            WriteAttribute(Resources.ContentVersionAttribute, "1.0");
            WriteAttribute(Resources.CreatedOnAttribute, formatContentCreatedOn);
        }
        public void WriteParameterFileGuid(string guid)
        {
            // Opened inside the step node and left open, so the parameter set written next nests
            // under it.
            m_writer.WriteStartElement(Resources.WSParamFileNode);
            WriteAttribute(Resources.GuidAttribute, guid);
        }
        public void WriteParameterSet(string executableNameContent)
        {
            // Left open so the caller's parameters nest under it; the SubGroupName value is what
            // the reader uses as the set's name.
            m_writer.WriteStartElement(Resources.ParameterSetNodeName);
            WriteAttribute(Resources.SubGroupTypeAttribute, "SecondaryAnalysis");
            WriteAttribute(Resources.SubGroupNameAttribute, "NA");
            // The executable attribute is omitted when the name is null or empty.
            if (!String.IsNullOrEmpty(executableNameContent))
            {
                WriteAttribute(Resources.ExecutableAttribute, executableNameContent);
            }
        }
        public KeyValuePair<string, string> BuildAttribute(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }
        #endregion
    }
}

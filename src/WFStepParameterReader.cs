#region usings
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;


using System.Xml;
using System.Xml.Linq;
using Zensaro.WorkflowFramework.Properties;
using Zensaro.Core.Common;
#endregion

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Holds one loaded file as key/value lists: the root's attributes, each parameter-set node,
    /// and per parameter-set node the controls beneath it. Load() clears everything first, so one
    /// instance reflects only the last file loaded.
    /// </summary>
    public class WFStepParameterReader
    {
        #region private(not public) vars
        private KeyValuePair<string, List<KeyValuePair<string, string>>> m_templateInfo = new KeyValuePair<string, List<KeyValuePair<string, string>>>();

        private List<KeyValuePair<string, List<KeyValuePair<string, string>>>> m_paramSetList = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
        private KeyValuePair<string, List<KeyValuePair<string, string>>> m_parameterSet;

        /// <summary>
        /// Indexed in step with m_paramSetList: entry i holds the controls under set i. Both
        /// lists are added to together, for parameter-set nodes only.
        /// </summary>
        private List<List<KeyValuePair<string, List<KeyValuePair<string, string>>>>> m_allParamsList = new List<List<KeyValuePair<string, List<KeyValuePair<string, string>>>>>();
        private List<KeyValuePair<string, List<KeyValuePair<string, string>>>> m_parameters;
        #endregion
        #region public methods & props
        public string ErrorMsg { get; set; }
        public List<KeyValuePair<string, string>> TemplateInfoValues { get { return m_templateInfo.Value; } }
        /// <summary>
        /// The first set whose key matches is taken, so a duplicate name is never reachable this
        /// way. The key is the sub-group name attribute, or a generated name, not the element name.
        /// </summary>
        public bool SetParametersBySetName(string name)//will call SetParametersByIndex() to update the values 
        {
            int i = 0;

            for (i = 0; i < m_paramSetList.Count; i++)
            {
                if (m_paramSetList[i].Key == name)
                {
                    return SetParametersByIndex(i);
                }
            }
            return false;
        }
        public bool SetParametersByIndex(int index)//re-assign the parameterSet depending on passed-in ParameterSet Index
        {
            // A file with no parameter-set node leaves the list empty, so even index 0 fails here
            // and the current selection stays as it was.
            if (index >= m_paramSetList.Count || index < 0)//index out of range
            {
                return false;
            }
            m_parameters = m_allParamsList[index];
            m_parameterSet = m_paramSetList[index];
            return true;
        }
        /// <summary>
        /// Before any set is selected this is the default pair, whose Value is null, so
        /// GetParameterSetValue would throw.
        /// </summary>
        public List<KeyValuePair<string, string>> ParameterSetValues { get { return m_parameterSet.Value; } }
        public List<KeyValuePair<string, List<KeyValuePair<string, string>>>> Parameters { get { return m_parameters; } }
        //
        // can use the following methods to get the value
        // 
        public List<string> GetTemplateInfoValue(string key)
        {
            return GetValue(TemplateInfoValues, key);
        }
        public List<string> GetParameterSetValue(string key)
        {
            return GetValue(ParameterSetValues, key);
        }
        /// <summary>
        /// Returns every value stored under the key, in document order. An absent key gives an
        /// empty list, never null.
        /// </summary>
        public List<string> GetValue(List<KeyValuePair<string, string>> source, string key)
        {
            //LINQ
            return (from p in source where p.Key == key select p.Value.ToString()).ToList();
        }
        //
        // for example: GetParameters("Samples")[0][2].Key, gets all parameters under
        // param "Samples", could be multiple of sample1, sample2...
        // call GetParameters(string) first, if you want to get the value of a certain param,the parameters will be differ,
        // see the structure
        //
        public List<List<KeyValuePair<string, string>>> GetParameters(string paramName)
        {
            //LINQ
            return (from p in m_parameters where p.Key == paramName select p.Value).ToList();
        }
        /// <summary>
        /// A child holding the attribute twice is added twice, once per match.
        /// </summary>
        public List<List<KeyValuePair<string, string>>> GetAllParametersWithAttribute(string paramName, string attribute)
        {
            var parameters = GetParameters(paramName);
            List<List<KeyValuePair<string, string>>> retList = new List<List<KeyValuePair<string, string>>>();

            for (int i = 0; i < parameters.Count; i++)
            {
                var child = parameters[i];
                foreach (KeyValuePair<string, string> p in child)
                {
                    if (p.Key == attribute)
                    {
                        retList.Add(child);
                    }
                }
            }

            return retList;
        }
        public List<string> GetAttributeValue(string paramName, string attributeName)
        {
            var parameters = GetParameters(paramName);
            List<string> retList = new List<string>();

            for (int i = 0; i < parameters.Count; i++)
            {
                var child = parameters[i];
                foreach (KeyValuePair<string, string> p in child)
                {
                    if (p.Key == attributeName)
                        retList.Add(p.Value);
                }
            }
            return retList;
        }
        #endregion
        #region private methods
        /// <summary>
        /// m_templateInfo and m_parameterSet go back to default pairs with null lists, so a file
        /// without root attributes leaves TemplateInfoValues null.
        /// </summary>
        private void Initialize()
        {
            m_templateInfo = new KeyValuePair<string, List<KeyValuePair<string, string>>>();
            m_parameterSet = new KeyValuePair<string, List<KeyValuePair<string, string>>>();
            m_parameters = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
            m_paramSetList.Clear();
            m_allParamsList.Clear();

        }
        /// <summary>
        /// Names are taken with their namespace in braces when there is one, so a lookup must use
        /// that full form.
        /// </summary>
        private List<KeyValuePair<string, string>> GetAttributeSet(XElement xml)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> kvp;

            foreach (XAttribute att in xml.Attributes())
            {
                kvp = new KeyValuePair<string, string>(att.Name.ToString(), att.Value);
                list.Add(kvp);
            }

            return list;
        }
        /// <summary>
        /// Only direct children are read. A grandchild's text is folded into its parent's Value,
        /// because XElement.Value joins all descendant text.
        /// </summary>
        private List<KeyValuePair<string, string>> GetControlSet(XElement xml)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> kvp;

            foreach (XElement control in xml.Elements())
            {
                kvp = new KeyValuePair<string, string>(control.Name.ToString(), control.Value);
                list.Add(kvp);
            }
            return list;
        }

        #endregion
        #region public methods
        // the parameters are organinzed as dictionary in dictionary                        
        // the structure is: TemplateInfo (only 1 item)
        //                   |_ param1 
        //                   |_ param2 
        //                   |   |_ (control-> Switch: value; ID:value; input file: value)
        //                   |   |_ (control-> Switch: value; ID:value; input file: value)
        //                   |_ param3 
        //                   |_ parameterSet (or other names but in XML root node, only 1 item)
        //                       |_ (control -> name: value, Date: value,...)
        //                       |_ (control -> name: value, Date: value,...)
        public bool Load(string fileName)
        {
            Initialize();

            XElement myDoc;
            // DTDs are ignored and no resolver is set, so no external entity or schema is fetched
            // while reading. Whitespace-only text is dropped, so indentation never appears in
            // values.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true };
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                myDoc = XElement.Load(reader);
            }
            List<KeyValuePair<string, string>> attrList;

            // Root attributes are the header; with none the header stays a default pair with a
            // null list.
            if (myDoc.HasAttributes)//only has templateInfo section
            {
                attrList = GetAttributeSet(myDoc);
                m_templateInfo = new KeyValuePair<string, List<KeyValuePair<string, string>>>(myDoc.Name.ToString(), attrList);
            }

            int num = 0;
            string paramName = string.Empty;

            foreach (XElement parameter in myDoc.Elements())
            {
                num = 0;
                paramName = string.Empty;
                // The control list is built for every first-level node, but kept only for a
                // parameter-set node, in step with the set list.
                var list = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

                //second level, get the control elements under the first level,elements could have attributes,value
                foreach (XElement control in parameter.Elements())
                {
                    //this level, some controls, could have elements e.g. parameterSet
                    // e.g. From <ParameterSet name = "Default">.........</ParameterSet> tag level to its inner tag level, 
                    // could have something like
                    // <FileGroup GUID = "FG01", type = "CEL">......</FileGroup>
                    // <Protocol GUID = "P01">
                    //         <MapFileName>AxiomGT1.mapping-file</MapFileName>
                    //         <progArgs>AxiomGT1.prmmap</progArgs>
                    //         <txtParams>bioconductor/experiment.txt</txtParams>
                    // </Protocol> 
                    // then "FileGroup" will be tag, of "FG01" has attribute...Protocol has the second tag level, and so on so forth
                    if (control.HasElements)
                    {
                        // A control with children is kept by its child elements; its own
                        // attributes are dropped.
                        var controlSetElements = GetControlSet(control);
                        var kvp = new KeyValuePair<string, List<KeyValuePair<string, string>>>(control.Name.ToString(), controlSetElements);
                        list.Add(kvp);
                    }
                    else//some controls don't have child elements, but could have attributes
                    {
                        // A control with neither children nor attributes is dropped, text and all.
                        if (control.HasAttributes)
                        {
                            var controlSetAttributes = GetAttributeSet(control);
                            var kvp = new KeyValuePair<string, List<KeyValuePair<string, string>>>(control.Name.ToString(), controlSetAttributes);
                            list.Add(kvp);
                        }
                    }
                }

                //first level of all the parameters in the xml file, get the tag and attributes
                //for example <PhenoData GUID = "PD01"...>, then "PhenoData" will be tag,
                //"PD01"...will be attributes
                if (parameter.HasAttributes)
                {
                    attrList = GetAttributeSet(parameter);
                    foreach (KeyValuePair<string, string> pair in attrList)
                    {
                        // The match ignores case, so "Name" and "name" both give the set its name.
                        if (pair.Key.ToLower() == Resources.SubGroupNameAttribute.ToLower())
                        {
                            paramName = pair.Value;
                            break;
                        }

                        // Each attribute ahead of the name attribute raises num, so an unnamed
                        // node with 3 attributes ends up as the set node name plus "3". A named
                        // node keeps the name, but any count before it is unused.
                        num++;

                        paramName = Resources.ParameterSetNodeName + num.ToString();
                    }

                    var p = new KeyValuePair<string, List<KeyValuePair<string, string>>>(paramName, attrList);
                    // Only the exact, case-sensitive element name counts as a parameter set. Every
                    // other first-level node with attributes goes to m_parameters instead.
                    if (parameter.Name.ToString() == Resources.ParameterSetNodeName)
                    {
                        m_paramSetList.Add(p);
                        m_allParamsList.Add(list);
                        // With several sets the last one stays here until SetParametersByIndex(0)
                        // below replaces it.
                        m_parameterSet = p;
                    }
                    else
                    {
                        m_parameters.Add(p);
                    }
                }
            }
            
            // using the first set is default, can be overwritten by
            // calling SetParametersByIndex() or SetParametersBySetName()
            SetParametersByIndex(0);
            return true;
        }
        #endregion

    }
}

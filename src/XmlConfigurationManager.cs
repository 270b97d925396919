/*
 * Reads values from the XML file named by the ThirdPartySoftwareListXml app setting. Each method
 * loads the file from disk again on every call, so nothing is cached and edits take effect on the
 * next read; the detector helpers call these with XPath expressions rooted at /SoftwareList.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using System.Xml.Linq;


namespace ThirdPartySoftwareDetector
{
    public class XmlConfigurationManager
    {
        /// <summary>
        /// Read once, when the class is first used, so a changed setting is seen only by a new
        /// process.
        /// </summary>
        public static string configurationPath = ConfigurationManager.AppSettings["ThirdPartySoftwareListXml"];

        /// <summary>
        /// Function to get inner text as list
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public static List<string> GetXmlInnerTextToList(string xmlNode)
        {
            List<string> xmlInnerText = new List<string>();
            XmlDocument Doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            Doc.XmlResolver = null;
            try
            {
                Doc.Load(configurationPath);
                // A path that matches nothing gives an empty list; each match adds its inner text,
                // in document order.
                XmlNodeList nodes = Doc.SelectNodes(xmlNode);
                foreach (XmlNode xmlNd in nodes)
                {
                    xmlInnerText.Add(xmlNd.InnerText);
                }

            }
            finally
            {
                if (Doc != null)
                    Doc = null;
            }
            return xmlInnerText;
        }

        /// <summary>
        /// Function to get inner text of xml tag
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public static string GetXmlInnerText(string xmlNode)
        {
            string xmlInnerText = string.Empty;
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            try
            {
                Doc.Load(configurationPath);

                if (Doc != null)
                {
                    // Throws NullReferenceException when the path matches nothing; there is no
                    // catch here, so the exception reaches the caller.
                    xmlInnerText = Doc.DocumentElement.SelectSingleNode(xmlNode).InnerText;
                }
            }
            finally
            {
                if (Doc != null)
                    Doc = null;
            }

            return xmlInnerText;
        }

        /// <summary>
        /// Function to get Action List
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetActionList()
        {
            Dictionary<string, string> ActionList = new Dictionary<string, string>();

            XDocument Doc =XDocument.Load(configurationPath);
            try
            {
                foreach (XElement elem in Doc.Root.Element("ValidationAction").Elements("ErrorMessage"))
                {
                    // A repeated ErrorCode makes Dictionary.Add throw, and a missing attribute
                    // also throws, so one bad element fails the whole list.
                    ActionList.Add(elem.Attribute("ErrorCode").Value, elem.Attribute("Action").Value);
                }
            }
            finally
            {
                if (Doc != null)
                    Doc = null;
            }
            return ActionList;
        }
    }
}

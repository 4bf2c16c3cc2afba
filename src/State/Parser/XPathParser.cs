/*
 * Reads parts of an XHTML document through XPath. Each public method builds a namespace manager
 * over the document's name table that binds the prefix xhtml to the XHTML namespace, so only
 * elements in that namespace match. Methods taking an XmlDocument search the whole document; those
 * taking an XmlNode search below that node, most at any depth and two among direct children only.
 * Single-node lookups return the first match in document order or null, and list lookups return a
 * possibly empty XmlNodeList.
 */
using System;
using System.Xml;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Parser
{
    class AppStateParserException : Exception
    {
        public AppStateParserException(string message) : base(message) { }
        public AppStateParserException(string message, Exception inner) : base(message, inner) { }
    }

    class XPathParserException : Exception
    {
        public XPathParserException(string message) : base(message) { }
        public XPathParserException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Utility class for extracting relevant information from XHTML content through its DOM representation.
    /// </summary>
    public class XPathParser
    {               
        /// <summary>
        /// This must equal the document's default xmlns exactly; a page with no namespace or a
        /// different URI gets no matches from any method.
        /// </summary>
        public static readonly String XHTML_NS_URI = "http://www.w3.org/1999/xhtml";        

        /// <summary>
        /// Rebuilt on every call; the prefix is local to these queries and need not appear in the
        /// document.
        /// </summary>
        private static XmlNamespaceManager GetXmlNamespaceManager(String xhtmlPrefix, XmlNameTable nameTable)
        {
            XmlNamespaceManager mgr = new XmlNamespaceManager(nameTable);
            mgr.AddNamespace(xhtmlPrefix, XHTML_NS_URI);  //assumes http://www.w3.org/1999/xhtml for the XHTML namespace url            
            return mgr;
        }

        public static String GetBaseUrl(XmlDocument doc)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", doc.NameTable);
            // Takes the first base element anywhere in the document; a base without href gives
            // null, the same as no base element.
            XmlNode baseNode = doc.SelectSingleNode("//xhtml:base", mgr);
            if (baseNode != null && baseNode.Attributes["href"] != null) {
                return baseNode.Attributes["href"].Value;
            }
            return null;
        }
      
       
        public static String GetTitle(XmlDocument doc)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", doc.NameTable);
            XmlNode titleNode = doc.SelectSingleNode("//xhtml:title", mgr);
            if (titleNode != null)
            {
                return titleNode.InnerText;
            }
            
            // Unlike GetBaseUrl, a missing element gives the empty string, not null.
            return "";
        }        

        public static XmlNode GetFormWithName(XmlDocument doc, String formName)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", doc.NameTable);
            // formName must not contain a single quote, because it is placed between single quotes
            // in the expression.
            return doc.SelectSingleNode(String.Format(".//xhtml:form[@name='{0}']", formName), mgr);
        }

        public static XmlNode GetDivWithClass(XmlDocument doc, String className)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", doc.NameTable);
            // The comparison uses the whole attribute, so a div with class "a b" is not found for
            // "a".
            return doc.SelectSingleNode(String.Format(".//xhtml:div[@class='{0}']", className), mgr);
        }

        public static XmlNodeList GetFormsInElement(XmlNode node)
        {
            // OwnerDocument is null when node is itself an XmlDocument, so the node methods need a
            // node inside a document.
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            return node.SelectNodes(".//xhtml:form", mgr);
        }

        public static XmlNodeList GetFormFields(XmlNode node)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            // Without .// only input and select elements that are direct children of node are
            // returned; GetFieldSetFormFields finds them at any depth.
            return node.SelectNodes("xhtml:input | xhtml:select", mgr);
        }

        public static XmlNodeList GetFieldSetFormFields(XmlNode node)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            // The union returns inputs and selects together in document order.
            return node.SelectNodes(".//xhtml:input | .//xhtml:select", mgr);
        }

        
        public static XmlNodeList GetFieldSets(XmlNode node)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            return node.SelectNodes(".//xhtml:fieldset", mgr);
        }

        public static XmlNode GetList(XmlNode node)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            // Returns only the first ul found at any depth.
            return node.SelectSingleNode(".//xhtml:ul", mgr);
        }

        public static XmlNodeList GetLinks(XmlNode node)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);

            return node.SelectNodes(".//xhtml:a", mgr);
        }

        /// <summary>
        /// Returns only the links that are direct children of the specified node,
        /// excluding links nested deeper within it.
        /// </summary>
        /// <param name="node">the node in which to search for links.</param>
        /// <returns>all XmlNodes for the links directly in the specified node.</returns>
        public static XmlNodeList GetTopLevelLinks(XmlNode node)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            return node.SelectNodes("xhtml:a", mgr);
        }

        public static XmlNodeList GetListItems(XmlNode node)
        {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            return node.SelectNodes(".//xhtml:li", mgr);
        }
               
        public static XmlNode GetLinkWithRelation(XmlNode node, String rel)
        {                        
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            // rel must equal the whole attribute value, so an a with rel "next prev" does not
            // match "next".
            return node.SelectSingleNode(String.Format(".//xhtml:a[@rel='{0}']", rel), mgr);
        }

        public static XmlNodeList GetSpans(XmlNode node) {
            XmlNamespaceManager mgr = GetXmlNamespaceManager("xhtml", node.OwnerDocument.NameTable);
            return node.SelectNodes(".//xhtml:span", mgr);
        }       
    }
}

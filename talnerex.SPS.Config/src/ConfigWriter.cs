using System;
using System.Text;
using System.Xml;

namespace talnerex.SPS.Config
{
    /// <summary>
    /// Writes a configuration document to disk with indented formatting.
    /// </summary>
    public sealed class ConfigWriter : IDisposable
    {
        #region private data members

        private readonly XmlTextWriter _xmlWriter;
        private bool _firstComment = true;
        private bool _firstElement = true;

        #endregion private data members

        #region constructors

        private ConfigWriter(string destinationFile)
        {
            _xmlWriter = new XmlTextWriter(destinationFile, Encoding.UTF8);
            _xmlWriter.Formatting = Formatting.Indented;
            _xmlWriter.Indentation = 4;
            _xmlWriter.IndentChar = ' ';
        }

        public static void WriteDocument(XmlDocument sourceDocument, string destinationFile)
        {
            using (var writer = new ConfigWriter(destinationFile))
            {
                writer.WriteDocument(sourceDocument);
            }
        }

        #endregion constructors

        #region private methods

        private void WriteDocument(XmlDocument sourceDocument)
        {
            WriteTag(sourceDocument);

            _xmlWriter.WriteEndElement();
            _xmlWriter.WriteEndDocument();
        }

        /// <summary>
        /// This recursive function actually writes the values of our configuration to the disk.
        /// The first element becomes the root element, elements without children are written
        /// with their attributes on separate lines.
        /// </summary>
        /// <param name="node1">Current node that needs to be processed</param>
        private void WriteTag(XmlNode node1)
        {
            XmlNodeList nodeList;
            bool isRoot;
            switch (node1.NodeType)
            {
                case XmlNodeType.Document:
                    foreach (XmlNode node in node1.ChildNodes)
                    {
                        WriteTag(node);
                    }
                    break;

                case XmlNodeType.XmlDeclaration:
                    _xmlWriter.WriteStartDocument();
                    break;

                case XmlNodeType.Comment:
                    if (!_firstComment)
                    {
                        _xmlWriter.WriteWhitespace("\t");
                        _xmlWriter.WriteComment(node1.Value);
                        _xmlWriter.WriteWhitespace("\r\n");
                    }
                    else
                    {
                        _xmlWriter.WriteComment(node1.Value);
                        _firstComment = false;
                    }
                    break;

                case XmlNodeType.Text:
                    _xmlWriter.WriteString(node1.Value);
                    break;

                case XmlNodeType.Element:
                    isRoot = _firstElement;
                    if (_firstElement)
                    {
                        _xmlWriter.WriteStartElement(node1.Name);
                        _xmlWriter.WriteWhitespace("\r\n\r\n");
                        _firstElement = false;
                    }
                    nodeList = node1.ChildNodes;
                    if (nodeList.Count != 0)
                    {
                        if (!isRoot)
                        {
                            _xmlWriter.WriteStartElement(node1.Name);
                            if (node1.Attributes != null)
                            {
                                foreach (XmlAttribute attr in node1.Attributes)
                                {
                                    _xmlWriter.WriteAttributeString(attr.Name, attr.Value);
                                }
                            }
                        }
                        foreach (XmlNode node in nodeList)
                        {
                            WriteTag(node);
                        }
                        if (!isRoot)
                        {
                            _xmlWriter.WriteEndElement();
                        }
                    }
                    else //Write Tags
                    {
                        if (node1.Attributes != null)
                        {
                            _xmlWriter.WriteWhitespace("\t");
                            _xmlWriter.WriteStartElement(node1.Name);
                            foreach (XmlAttribute attr in node1.Attributes)
                            {
                                _xmlWriter.WriteAttributeString("\r\n\t\t" + attr.Name, attr.Value);
                            }
                            _xmlWriter.WriteEndElement();
                            _xmlWriter.WriteWhitespace("\r\n\r\n");
                        }
                    }
                    break;
            }
        }

        public void Dispose()
        {
            _xmlWriter.Close();
        }

        #endregion private methods
    }
}

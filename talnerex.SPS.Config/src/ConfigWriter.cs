/*
 * Writes an XmlDocument to a file as UTF-8 with four-space indentation, walking its nodes
 * recursively and adding extra whitespace around comments, the root element and elements that have
 * no children. The static WriteDocument is the only way in: it creates an instance, which opens
 * the XmlTextWriter, then runs WriteTag from the document node, closes the root element and the
 * document, and disposes the writer. The two first-flags belong to the instance, so each call
 * starts with fresh flags and handles exactly one document.
 */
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

        /// <summary>
        /// Opened in the constructor and closed only by Dispose; every write made during the walk
        /// goes through it.
        /// </summary>
        private readonly XmlTextWriter _xmlWriter;
        /// <summary>
        /// Cleared after the first comment is written; every later comment gets a tab before it and
        /// a line break after it.
        /// </summary>
        private bool _firstComment = true;
        /// <summary>
        /// True until the first element node is reached; that element is treated as the root, whose
        /// start tag is written once and whose end tag is left for WriteDocument to close.
        /// </summary>
        private bool _firstElement = true;

        #endregion private data members

        #region constructors

        private ConfigWriter(string destinationFile)
        {
            // Creates the destination file, or overwrites an existing one, and encodes its text as
            // UTF-8.
            _xmlWriter = new XmlTextWriter(destinationFile, Encoding.UTF8);
            _xmlWriter.Formatting = Formatting.Indented;
            _xmlWriter.Indentation = 4;
            _xmlWriter.IndentChar = ' ';
        }

        public static void WriteDocument(XmlDocument sourceDocument, string destinationFile)
        {
            // The using block closes the file even when the walk throws, leaving whatever had been
            // written up to that point.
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

            // WriteTag never writes the root's end tag, so it is closed here before the document
            // is ended.
            _xmlWriter.WriteEndElement();
            _xmlWriter.WriteEndDocument();
        }

        /// <summary>
        /// This recursive function actually writes the values of our configuration to the disk.
        /// The first element becomes the root element, elements without children are written
        /// with their attributes on separate lines.
        /// </summary>
        /// <param name="currentNode">Current node that needs to be processed</param>
        private void WriteTag(XmlNode currentNode)
        {
            XmlNodeList nodeList;
            bool isRoot;
            // Node types with no case here, such as whitespace, CDATA and processing instructions,
            // are not written, so the layout comes only from the whitespace this method writes
            // itself.
            switch (currentNode.NodeType)
            {
                case XmlNodeType.Document:
                    foreach (XmlNode node in currentNode.ChildNodes)
                    {
                        WriteTag(node);
                    }
                    break;

                case XmlNodeType.XmlDeclaration:
                    // The source declaration's attributes are not copied; WriteStartDocument
                    // writes its own declaration using the writer's UTF-8 encoding.
                    _xmlWriter.WriteStartDocument();
                    break;

                case XmlNodeType.Comment:
                    if (!_firstComment)
                    {
                        _xmlWriter.WriteWhitespace("\t");
                        _xmlWriter.WriteComment(currentNode.Value);
                        _xmlWriter.WriteWhitespace("\r\n");
                    }
                    else
                    {
                        _xmlWriter.WriteComment(currentNode.Value);
                        _firstComment = false;
                    }
                    break;

                case XmlNodeType.Text:
                    // WriteString escapes characters such as < and & that appear in the text.
                    _xmlWriter.WriteString(currentNode.Value);
                    break;

                case XmlNodeType.Element:
                    // isRoot is captured before the flag is cleared, so the checks below can still
                    // tell the root apart from other elements.
                    isRoot = _firstElement;
                    if (_firstElement)
                    {
                        _xmlWriter.WriteStartElement(currentNode.Name);
                        // Only the root's name is written, followed by a blank line; its
                        // attributes are not copied.
                        _xmlWriter.WriteWhitespace("\r\n\r\n");
                        _firstElement = false;
                    }
                    nodeList = currentNode.ChildNodes;
                    if (nodeList.Count != 0)
                    {
                        // A non-root element with children is written in full: start tag, each
                        // attribute by name and value, its children recursively, then its end tag.
                        // For the root, only the children are walked.
                        if (!isRoot)
                        {
                            _xmlWriter.WriteStartElement(currentNode.Name);
                            if (currentNode.Attributes != null)
                            {
                                foreach (XmlAttribute attr in currentNode.Attributes)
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
                        // Elements without children take this branch: each is written after a tab
                        // and closed at once, each attribute name gets a leading line break and
                        // two tabs, and a blank line follows the element.
                        if (currentNode.Attributes != null)
                        {
                            _xmlWriter.WriteWhitespace("\t");
                            _xmlWriter.WriteStartElement(currentNode.Name);
                            foreach (XmlAttribute attr in currentNode.Attributes)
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

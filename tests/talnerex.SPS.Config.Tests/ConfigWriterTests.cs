/*
 * Checks that ConfigWriter.WriteDocument saves an in-memory XmlDocument to a file without
 * flattening its sections. The test loads the written file back and reads each part through XPath:
 * attributes, nested child elements and text content.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace talnerex.SPS.Config.Tests
{
    public class ConfigWriterTests
    {
        [Fact]
        public void SectionsWithChildrenAndTextKeepTheirStructure()
        {
            var source = new XmlDocument();
            source.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><talnerex.SPS.Console gridPageSize=\"25\" />" +
                "<appSettings mode=\"a\"><add key=\"k\" value=\"v\" /></appSettings><note>text</note></configuration>");
            // A fresh GUID in the name keeps repeated or parallel runs from sharing one file.
            var file = Path.Combine(Path.GetTempPath(), "sps013-" + Guid.NewGuid().ToString("N") + ".config");

            ConfigWriter.WriteDocument(source, file);

            var written = new XmlDocument();
            written.Load(file);
            var root = written.DocumentElement;
            // XPath allows dots inside an element name, so this path finds the child element named
            // exactly talnerex.SPS.Console.
            Assert.Equal("25", ((XmlElement)root.SelectSingleNode("talnerex.SPS.Console")).GetAttribute("gridPageSize"));
            Assert.Equal("a", ((XmlElement)root.SelectSingleNode("appSettings")).GetAttribute("mode"));
            Assert.Equal("v", ((XmlElement)root.SelectSingleNode("appSettings/add")).GetAttribute("value"));
            Assert.Equal("text", root.SelectSingleNode("note").InnerText);
            File.Delete(file);
        }
    }
}

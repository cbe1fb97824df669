/*
 * Runs XSLT transforms and returns the output in a new MemoryStream that the caller must dispose.
 * Every overload except one compiles the stylesheet anew on each call with default settings. In
 * the overload taking args and a flag, useJScript true compiles the stylesheet with script enabled
 * and keeps it in a static cache keyed by the path string, guarded by a lock. Only that overload
 * rewinds the result; the others return it positioned at its end.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace talnerex.SPS.Utility
{
    public class TransfromUtility
    {
        /// <summary>
        /// Keys are stylesheet paths exactly as passed, so two spellings of one path compile and
        /// cache twice; entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, XslCompiledTransform> XslCache = new Dictionary<string, XslCompiledTransform>();
        private static readonly object _lock = new object();

        #region Methods

        public static Stream TransformData(Stream srcXML, string xslFile)
        {
            Stream writerStream = new MemoryStream();
            XslCompiledTransform trans = new XslCompiledTransform();
            trans.Load(xslFile);
            XPathDocument doc = new XPathDocument(srcXML);
            trans.Transform(doc, new XsltArgumentList(), writerStream);
            // Left positioned at its end; callers must set Position to 0 before reading.
            return writerStream;
        }

        public static Stream TransformData(XmlReader srcXML, string xslFile)
        {
            Stream writerStream = new MemoryStream();
            XslCompiledTransform trans = new XslCompiledTransform();
            trans.Load(xslFile);
            trans.Transform(srcXML, new XsltArgumentList(), writerStream);
            return writerStream;
        }

        public static Stream TransformData(Stream srcXML, XmlReader xslReader)
        {
            Stream writerStream = new MemoryStream();
            XslCompiledTransform trans = new XslCompiledTransform();
            trans.Load(xslReader);
            XPathDocument doc = new XPathDocument(srcXML);
            trans.Transform(doc, new XsltArgumentList(), writerStream);
            return writerStream;
        }

        public static Stream TransformData(Stream srcXML, string xslFile, Dictionary<string, string> args)
        {
            return TransformData(srcXML, xslFile, args, false);
        }

        public static Stream TransformData(Stream srcXML, string xslFile, Dictionary<string, string> args, bool useJScript)
        {
            Stream writerStream = new MemoryStream();
            XslCompiledTransform trans;

            if (useJScript)
            {
                // Lookup and insert share one lock, so two callers cannot both compile and Add the
                // same key; the transform itself runs after the lock is released.
                lock (_lock)
                {
                    if (XslCache.ContainsKey(xslFile))
                    {
                        trans = XslCache[xslFile];
                    }
                    else
                    {
                        trans = new XslCompiledTransform();
                        XsltSettings config = new XsltSettings();
                        XmlUrlResolver urlResolver = new XmlUrlResolver();
                        // Imported or included stylesheets are fetched with the process's default
                        // credentials.
                        urlResolver.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        config.EnableScript = true;   //Allow script in the stylesheets
                        trans.Load(xslFile, config, urlResolver);
                        XslCache.Add(xslFile, trans);
                    }
                }
            }
            else
            {
                trans = new XslCompiledTransform();
                trans.Load(xslFile);
            }

            XsltArgumentList argument = new XsltArgumentList();

            // Every entry becomes a parameter in the empty namespace; a null dictionary throws
            // here.
            foreach (KeyValuePair<string, string> arg in args)
            {
                argument.AddParam(arg.Key, "", arg.Value);
            }

            XPathDocument doc = new XPathDocument(srcXML);
            trans.Transform(doc, argument, writerStream);
            // Rewound so callers such as CreateFile can read the result from its start.
            writerStream.Position = 0;
            return writerStream;
        }

        #endregion
    }
}

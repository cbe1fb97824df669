/*
 * Generates a user control's markup file by merging a form XML document with its resource XML and
 * running the result through an XSLT stylesheet. It can also generate a companion .cs file, but
 * only the first time. The constructor only stores its inputs. Publish then maps the virtual path,
 * backs up any existing file, keeps its "<%@ Control ... %>" directive, regenerates the file
 * through CreateFile and writes the kept directive back over the generated one. The static
 * GenerateForm overloads follow the same steps with absolute paths. They accept the form as a
 * string or as gzipped bytes, take resources from a DataTable serialized by GetResources, read the
 * old directive from a source file and write a separate destination file.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Valnonex.Resources;
using talnerex.SPS.Config;
using talnerex.SPS.Contracts.GeneratedTypes;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility
{
    public class PublishFormGenerator
    {
        #region Constants

        /// <summary>
        /// _htmlViewFile and _csViewFile are virtual paths that Publish resolves with MapPath;
        /// _relativeHtmlViewFile is instead combined with an application base path and "Web" by the
        /// static GenerateForm path.
        /// </summary>
        private const string _htmlViewFile = "/SPS/DlgControls/SPSObjectDialogTabType/TransfromTemplates/HTMLView.xslt";
        private const string _relativeHtmlViewFile = @"DlgControls\SPSObjectDialogTabType\TransfromTemplates\HTMLView.xslt";
        /// <summary>
        /// Assigned as the resource DataTable's TableName before serialization, so each row is
        /// written by WriteXml as an element with this name.
        /// </summary>
        private const string _resourcesTable = "SPSCustomStringsClass";
        private const string _csViewFile = "/SPS/DlgControls/SPSObjectDialogTabType/TransfromTemplates/CSView.xslt";

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the arguments; nothing is validated until Publish, which needs a non-empty
        /// path that the server can map.
        /// </summary>
        public PublishFormGenerator(HttpServerUtility server, string xmlForm, string xmlFormRes, string path, string typeName, ObjectsType objectsType)
        {
            _server = server;
            _xmlForm = xmlForm;
            _xmlFormRes = xmlFormRes;
            _path = path;
            _typeName = typeName;
            _objectsType = objectsType;
        }

        #endregion

        #region Publish method

        public void Publish()
        {
            // Rejected before any file work, so no backup or generation happens without a target.
            if (string.IsNullOrEmpty(_path))
                throw new ArgumentException("ContentUserControl");

            string header = string.Empty;
            string fileName = _server.MapPath(_path);
            // When a previous version exists, its Control directive is captured and the file is
            // copied to fileName + ".backup", replacing any older backup; read-only is cleared on
            // both files first so the copy can overwrite.
            if (File.Exists(fileName))
            {
                //Backup
                header = GetOldHeader(fileName);
                string fileNameBackup = fileName + ".backup";
                FileHelper.SetReadOnly(fileName, false);
                FileHelper.SetReadOnly(fileNameBackup, false);
                File.Copy(fileName, fileNameBackup, true);
            }

            // Overwrites the original markup with fresh output from HTMLView.xslt, which is why
            // the header and backup are taken before this call.
            CreateFile(_server.MapPath(_path), _server.MapPath(_htmlViewFile), _xmlForm, _xmlFormRes, _typeName, _objectsType);

            // header is empty both when no file existed and when the old file had no Control
            // directive; in either case the directive produced by the stylesheet stays.
            if (!string.IsNullOrEmpty(header))
            {
                SetOldHeader(fileName, header);
            }

            //Only the first time
            string newFile = _path + ".cs";
            string csFileName = _server.MapPath(newFile);
            // The .cs file is generated only when it does not exist yet, so an existing one is
            // never overwritten by republishing; Wizard forms never get one.
            if (!File.Exists(csFileName) && _objectsType != ObjectsType.Wizard)
            {
                CreateFile(csFileName, _server.MapPath(_csViewFile), _xmlForm, _xmlFormRes, _typeName, _objectsType);
            }

            // Reached only when every step above succeeded; an exception anywhere earlier skips
            // this invalidation.
            DBResManager.InvalidateCustomCache();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the whole file as UTF-8 and returns its first Control directive, or an empty
        /// string when there is none.
        /// </summary>
        private static string GetOldHeader(string fileName)
        {
            using (StreamReader reader = new StreamReader(fileName, Encoding.UTF8))
            {
                return GetASCXHeader(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// ReplaceASCXHeader returns the text unchanged when no directive matches, so the file is
        /// then rewritten with the same content; it is written only when the content is non-empty.
        /// </summary>
        private static void SetOldHeader(string fileName, string newHeader)
        {
            string content;
            using (StreamReader reader = new StreamReader(fileName, Encoding.UTF8))
            {
                content = ReplaceASCXHeader(reader.ReadToEnd(), newHeader);
            }

            if (!string.IsNullOrEmpty(content))
            {
                File.WriteAllText(fileName, content, Encoding.UTF8);
            }
        }

        private static string ReplaceASCXHeader(string fileContent, string newHeader)
        {
            // Matches from "<%" to "%>" with "@ Control" in between; "(.)*" is greedy and '.'
            // stops at line breaks, so on a line like <%@ Control ... %><%@ Register ... %> the
            // match covers both blocks. ExplicitCapture turns the unnamed groups into
            // non-capturing ones.
            string pattern = "<%(.)*@ Control(.)*%>";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            MatchCollection results = regex.Matches(fileContent);

            if (results.Count > 0)
            {
                // A count of 1 replaces only the first match, leaving any later matching text as
                // generated.
                fileContent = regex.Replace(fileContent, newHeader, 1);
            }

            return fileContent;
        }

        private static string GetASCXHeader(string fileContent)
        {
            string pattern = "<%(.)*@ Control(.)*%>";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            MatchCollection results = regex.Matches(fileContent);

            // Returns on the first element, so at most one match is ever read; an empty collection
            // falls through to string.Empty.
            foreach (Match match in results)
            {
                return match.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Merges the two XML strings, transforms them with the stylesheet at absXsltPage and
        /// writes the text to absDestUrl, creating the destination folder when it is missing.
        /// </summary>
        private static void CreateFile(string absDestUrl, string absXsltPage, string xmlForm, string xmlFormRes, string typeName, ObjectsType objectsType)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlForm);
            XmlDocument xmlDocRes = new XmlDocument();
            xmlDocRes.LoadXml(xmlFormRes);
            if (xmlDoc.DocumentElement == null)
                throw new Exception(_resource.GetTypeString("XmlFromNotValid"));
            if (xmlDocRes.DocumentElement == null)
                throw new Exception(_resource.GetTypeString("XmlFromResNotValid"));

            // ImportNode deep-copies the resource root into the form document, because a node
            // cannot be appended to a different document; the copy becomes the last child of the
            // form root so the stylesheet reads both from one tree.
            XmlNode xmlNode = xmlDoc.ImportNode(xmlDocRes.DocumentElement, true);
            xmlDoc.DocumentElement.AppendChild(xmlNode);

            byte[] buffer;
            using (Stream tw = new MemoryStream())
            {
                xmlDoc.Save(tw);
                // Rewound so TransformData reads the saved XML from its start.
                tw.Position = 0;
                System.Collections.Generic.Dictionary<string, string> args = new System.Collections.Generic.Dictionary<string, string>();
                args.Add("SelectedItem", System.Guid.Empty.ToString());
                // Each entry becomes an XSLT parameter. ClassName comes from the destination file
                // name, e.g. @"C:\web\Forms\Edit.ascx" gives "Edit". ObjectsType is passed as the
                // enum's integer value in text.
                args.Add("ClassName", GetClassName(absDestUrl));
                args.Add("TypeName", typeName);
                args.Add("GenerateFile", "1");
                args.Add("ObjectsType", ((int)objectsType).ToString());
                args.Add("EmptyTitle", _resource.GetTypeString("TabFrom.EmptyDesignPage"));

                // The true flag makes TransfromUtility load the stylesheet with script enabled and
                // reuse its cached compiled copy; the resulting stream is copied into buffer.
                using (Stream ms = TransfromUtility.TransformData(tw, absXsltPage, args, true))
                {
                    buffer = new byte[ms.Length];

                    ms.Position = 0;
                    ms.Read(buffer, 0, (Int32)ms.Length);
                }
            }
            //Check for folders
            if (!Directory.Exists(Path.GetDirectoryName(absDestUrl)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(absDestUrl));
            }
            // The bytes are decoded as UTF-8 and written with File.WriteAllText's default
            // encoding, UTF-8 without a byte order mark.
            File.WriteAllText(absDestUrl, Encoding.UTF8.GetString(buffer));
        }

        /// <summary>
        /// Takes the text after the last backslash and before the last ".ascx". For example,
        /// @"C:\web\Edit.ascx" and "Edit.ascx" both give "Edit", and @"C:\web\Edit.ascx.cs" also
        /// gives "Edit", so the markup and the .cs file share a class name. Only backslashes count
        /// as separators.
        /// </summary>
        private static string GetClassName(string path)
        {
            string className;
            int position = path.LastIndexOf(@"\");
            if (position != -1)
            {
                int control = path.LastIndexOf(".ascx");
                if (control != -1)
                {
                    className = path.Substring(position + 1, control - position - 1);
                }
                else
                {
                    className = path.Substring(position + 1);
                }
            }
            else
            {
                int control = path.LastIndexOf(".ascx");
                if (control != -1)
                {
                    className = path.Substring(0, control);
                }
                else
                {
                    className = path;
                }
            }
            return className;
        }

        /// <summary>
        /// Makes the configured application base path absolute with Path.GetFullPath and forwards
        /// to the overload that takes it explicitly.
        /// </summary>
        public static void GenerateForm(string xmlForm, DataTable resTable, string absFileSource, string absFileDestination, ObjectsType objectsType)
        {
            GenerateForm(xmlForm, resTable, absFileSource, absFileDestination, Path.GetFullPath(talnerex.SPS.Config.Provider.Settings.ApplicationBasePath), objectsType);
        }

        public static void GenerateForm(string xmlForm, DataTable resTable, string absFileSource, string absFileDestination, string applicationBasePath, ObjectsType objectsType)
        {
            // Renames the caller's table in place, so the caller sees this TableName after the
            // call.
            resTable.TableName = _resourcesTable;
            // Yields <base>\Web\DlgControls\...\HTMLView.xslt; the type name passed on is the
            // fixed text "Generator".
            string absHtmlViewFile = Path.Combine(applicationBasePath, "Web", _relativeHtmlViewFile);
            GenerateForm(xmlForm, resTable, absHtmlViewFile, absFileSource, absFileDestination, "Generator", objectsType);
        }

        public static void GenerateForm(byte[] ArchXmlForm, DataTable resTable, string absFileSource, string absFileDestination, string applicationBasePath, ObjectsType objectsType)
        {
            if (ArchXmlForm == null)
                throw new ArgumentNullException("ArchXmlForm");

            // The unzipped result takes the same path as a form given directly as a string.
            GenerateForm(GZipHelper.Unzip(ArchXmlForm), resTable, absFileSource, absFileDestination, applicationBasePath, objectsType);
        }

        public static void GenerateForm(byte[] ArchXmlForm, DataTable resTable, string absFileSource, string absFileDestination, ObjectsType objectsType)
        {
            if (ArchXmlForm == null)
                throw new ArgumentNullException("ArchXmlForm");

            GenerateForm(GZipHelper.Unzip(ArchXmlForm), resTable, absFileSource, absFileDestination, objectsType);
        }

        /// <summary>
        /// Unlike Publish, reads the header from absFileSource but writes absFileDestination, makes
        /// no backup and invalidates no cache; a missing source file only means the generated
        /// directive is kept.
        /// </summary>
        public static void GenerateForm(string xmlForm, DataTable resTable, string absHtmlViewFile, string absFileSource, string absFileDestination, string typeName, ObjectsType objectsType)
        {
            if (string.IsNullOrEmpty(absFileSource))
                throw new NullReferenceException("absFileSource");

            string header = string.Empty;
            if (File.Exists(absFileSource))
            {
                header = GetOldHeader(absFileSource);
            }
            // Resources arrive as a DataTable and are turned into the XML text CreateFile expects
            // by GetResources.
            CreateFile(absFileDestination, absHtmlViewFile, xmlForm, GetResources(resTable), typeName, objectsType);

            if (!string.IsNullOrEmpty(header))
            {
                SetOldHeader(absFileDestination, header);
            }
        }

        /// <summary>
        /// Writes the table as XML into memory and reads it back as a string; any failure is traced
        /// and rethrown unchanged.
        /// </summary>
        public static string GetResources(DataTable table)
        {
            try
            {
                using (Stream mem = new MemoryStream())
                {
                    table.WriteXml(mem);
                    using (StreamReader r = new StreamReader(mem))
                    {
                        // WriteXml leaves the stream at its end, so without this rewind ReadToEnd
                        // would return an empty string.
                        r.BaseStream.Position = 0;
                        return r.ReadToEnd();
                    }
                }
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine(exp.ToString());
                throw;
            }
        }
        #endregion

        #region Variable

        string _xmlForm;
        HttpServerUtility _server;
        string _path;
        string _typeName;
        string _xmlFormRes;
        ObjectsType _objectsType;
        /// <summary>
        /// Shared by all instances and created when the type is first used; it supplies the
        /// exception messages and the EmptyTitle parameter text.
        /// </summary>
        static ResHelper _resource = GRM.GetHelper(typeof(PublishFormGenerator));

        #endregion
    }
}

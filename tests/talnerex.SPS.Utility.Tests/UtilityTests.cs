using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Web;
using talnerex.SPS.Engines;
using talnerex.SPS.Engines.Workers.History;
using talnerex.SPS.Licensing;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.Export;
using talnerex.SPS.Utility.HtmlUtils;
using talnerex.SPS.Utility.KnowledgeBase;
using Valnonex.Hosting.Contracts;
using Valnonex.StorageService.Contracts;
using Xunit;

namespace talnerex.SPS.Utility.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// With no licence loaded, every IsLicensed overload refuses, there is no default
        /// certificate, and the certificate list is empty.
        /// </summary>
        [Fact]
        public void WithoutLicenceEveryCheckRefuses()
        {
            var provider = Provider.Instance;
            Assert.False(provider.IsLicensed());
            Assert.False(provider.IsLicensed(Provider.m42ServiceDesk));
            Assert.False(provider.IsLicensed("m42InternalDEV"));
            Assert.False(provider.IsLicensed("M42SCCMConnector", Guid.NewGuid()));
            Assert.Null(provider.DefaultProductCertificate);
            Assert.Empty(provider.Cast<Certificate>());
            Assert.False(provider.Certificates.MoveNext());
        }
    }

    public class EngineTests
    {
        [Fact]
        public void HistoryServiceIsOneSharedWorker()
        {
            // Repeated GetWorker calls return the same instance. A type with no registered
            // controller throws InvalidOperationException.
            EngineProxy.Register(new HistoryController());
            var first = EngineProxy.GetWorker(typeof(IHistory));
            Assert.IsType<HistoryWorker>(first);
            Assert.Same(first, EngineProxy.GetWorker(typeof(IHistory)));
            Assert.Throws<InvalidOperationException>(() => EngineProxy.GetWorker(typeof(IDisposable)));
        }
    }

    public class ConvertHelperTests
    {
        [Theory]
        [InlineData("O'Neil", "O''Neil")]
        [InlineData(null, null)]
        public void EncodeDbStringDoublesQuotes(string value, string expected)
        {
            Assert.Equal(expected, ConvertHelper.EncodeDbString(value));
        }

        [Theory]
        [InlineData("abcdef", 3, "abc")]
        [InlineData("ab", 3, "ab")]
        public void TruncateStringCutsToLength(string value, int length, string expected)
        {
            Assert.Equal(expected, ConvertHelper.TruncateString(value, length));
        }

        [Theory]
        [InlineData("2.5", 2.5)]
        [InlineData("x", -1.0)]
        [InlineData(null, -1.0)]
        public void ParseDoubleFallsBackToDefault(string value, double expected)
        {
            Assert.Equal(expected, ConvertHelper.ParseDouble(value, -1.0));
        }

        [Fact]
        public void UtcAndLocalTimeConvertInBothDirections()
        {
            // A fixed +2 h offset with no daylight saving, so 10:00 UTC becomes 12:00 on any date.
            var zone = TimeZoneInfo.CreateCustomTimeZone("plus2", TimeSpan.FromHours(2), "plus2", "plus2");
            var utc = new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            var local = ConvertHelper.UTCtoLocalTime(utc, zone);
            Assert.Equal(12, local.Hour);
            Assert.Equal(utc, ConvertHelper.LocalTimeToUTC(local, zone));
            // DateTime.MinValue is returned unchanged rather than shifted.
            Assert.Equal(DateTime.MinValue, ConvertHelper.UTCtoLocalTime(DateTime.MinValue, zone));
        }
    }

    public class FileHelperTests
    {
        /// <summary>
        /// Only a bare file name is accepted. A relative path, a subfolder or an empty name throws
        /// ArgumentException.
        /// </summary>
        [Theory]
        [InlineData("../secret.txt")]
        [InlineData("sub/file.dat")]
        [InlineData("")]
        public void TempFileLocationRefusesPaths(string name)
        {
            Assert.Throws<ArgumentException>(() => FileHelper.GetTempFileLocation(name));
        }

        [Fact]
        public void TempFileIsCreatedAndSafelyDeleted()
        {
            var path = FileHelper.GetTempFileLocation(FileHelper.GenerateTempFileName(".dat"));
            File.WriteAllText(path, "x");
            FileHelper.SafeDeleteFile(path);
            Assert.False(File.Exists(path));
            // Deleting a file that no longer exists must not throw.
            FileHelper.SafeDeleteFile(path);
        }

        [Fact]
        public void DownloadReloadReadsTheFileNameApartFromTheValuesAfterIt()
        {
            var output = new StringWriter();
            // The script writer needs an HttpContext. It is cleared in finally so other tests
            // start without one.
            HttpContext.Current = new HttpContext(new HttpRequest("FinishPage.aspx", "http://localhost/SPS/Wizard.aspx?step=2", "step=2"), new HttpResponse(output));
            try
            {
                // the export wizard's finish page hands the temp name on with the catalog of the file name
                FileHelper.FlushWizardFileDownloadScript("a b.dat&catalog=42");
                // Unescape undoes the escaping of the link inside the script string.
                string url = Regex.Unescape(Regex.Match(output.ToString(), "href = \"([^\"]*)\"").Groups[1].Value);
                // HttpRequest reads its query from the separate string, not from the URL.
                var reload = new HttpRequest("FinishPage.aspx", "http://localhost" + url, url.Substring(url.IndexOf('?') + 1));
                Assert.Equal("a b.dat", reload.QueryString[FileHelper.DownloadFileNameKey]);
                Assert.Equal("42", reload.QueryString["catalog"]);
                Assert.Equal("2", reload.QueryString["step"]);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }

    public class ExcelHelperTests
    {
        [Fact]
        public void GeneratedSheetReadsBackAsLists()
        {
            var helper = new ExcelHelper();
            var rows = new List<List<string>> { new List<string> { "1", "a" }, new List<string> { "2", "b" } };
            using (var stream = helper.GenerateExcel(new[] { "Id", "Name" }, rows))
            {
                // The stream is rewound because writing leaves it at the end.
                stream.Position = 0;
                var read = helper.ToLists(stream);
                Assert.Equal(new[] { "Id", "Name" }, read.Item1);
                Assert.Equal(rows, read.Item2);
            }
            // Bytes that are not a workbook give null instead of throwing.
            Assert.Null(helper.ToLists(new MemoryStream(new byte[] { 1, 2, 3 })));
        }

        [Fact]
        public void ValuesAreReadFromTheirHeadersColumnPastABlankHeader()
        {
            var helper = new ExcelHelper();
            var rows = new List<List<string>> { new List<string> { "1", "note", "a" } };
            using (var stream = helper.GenerateExcel(new[] { "Id", "", "Name" }, rows))
            {
                stream.Position = 0;
                var read = helper.ToLists(stream);
                Assert.Equal(new[] { "Id", "Name" }, read.Item1);
                Assert.Equal(new List<string> { "1", "a" }, read.Item2[0]);
            }
        }
    }

    public class KnowledgeBaseWarningTests
    {
        [Fact]
        public void WarningSurvivesBinarySerialization()
        {
            var warning = new KnowledgeBaseWarning("0200", "Title", "Text");
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, warning);
                stream.Position = 0;
                var copy = (KnowledgeBaseWarning)formatter.Deserialize(stream);
                Assert.Equal("Title", copy.Title);
                // HelpLink is derived from the warning's data, so it is compared with the original
                // rather than with fixed text.
                Assert.Equal(warning.HelpLink, copy.HelpLink);
            }
        }
    }

    public class AttachmentDuplicatorTests
    {
        /// <summary>
        /// Records each target folder and maps every copied file to the same new id. Members these
        /// tests do not need throw.
        /// </summary>
        private class FakeStore : IStorageService
        {
            public readonly List<string> Folders = new List<string>();
            public readonly Guid CopyId = Guid.NewGuid();

            public void DeleteFile(Guid fileId)
            {
            }

            public Tuple<Guid, Guid>[] CopyFiles(IEnumerable<Guid> fileIds, string targetFolder)
            {
                Folders.Add(targetFolder);
                return fileIds.Select(id => Tuple.Create(id, CopyId)).ToArray();
            }

            public talnerex.SPS.DatabaseFileStorage.DatabaseFile[] ListFiles(string folder) => throw new NotSupportedException();
            public talnerex.SPS.DatabaseFileStorage.DatabaseFile GetFileInfo(Guid fileId) => throw new NotSupportedException();
            public talnerex.SPS.DatabaseFileStorage.DatabaseFile StoreFile(talnerex.SPS.DatabaseFileStorage.DatabaseFile fileInfo, Stream data) => throw new NotSupportedException();
            public void UpdateFileInfo(talnerex.SPS.DatabaseFileStorage.DatabaseFile fileInfo) => throw new NotSupportedException();
            public Stream ReadFileData(Guid fileId) => throw new NotSupportedException();
        }

        [Fact]
        public void ImagesOfAnotherObjectAreCopiedToTheTarget()
        {
            var store = new FakeStore();
            ContainerFactory.Container.RegisterInstance<IStorageService>(store);
            Guid type = Guid.NewGuid(), obj = Guid.NewGuid(), file = Guid.NewGuid(), otherObj = Guid.NewGuid();
            string Img(Guid o) => $"<img src=\"/SPS/Forms/AttachmentHandler.ashx?FileID={file}&amp;ObjectID={o}&amp;TypeID={type}\">";

            // An image already attached to the target object is left as it is, and nothing is
            // copied.
            Assert.Equal(Img(obj), AttachmentDuplicator.CopyAttachedImages(Img(obj), type, obj));
            Assert.Empty(store.Folders);

            var copied = AttachmentDuplicator.CopyAttachedImages(Img(otherObj), type, obj);
            // An image of another object is copied into the folder "OBJ:{object},{type}" of the
            // target. The link then points to the new file id and the target object.
            Assert.Equal(new[] { $"OBJ:{obj},{type}" }, store.Folders);
            Assert.Contains("FileID=" + store.CopyId.ToString("D"), copied);
            Assert.Contains("ObjectID=" + obj.ToString("D"), copied);
        }
    }
}

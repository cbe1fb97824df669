/*
 * Exports a grid's DataTable as a downloadable file. Transform writes an in-memory XML document
 * whose Root holds the exportable columns, the rows, a list of cell format styles and any extra
 * caller XML. It then has XsltCodePageHelper load the XSLT with its output encoding set to the
 * export code page, runs the transformation and streams the result to the HTTP response as an
 * attachment. WriteColumns and WriteTable apply the same column filter, so header and cell
 * elements line up. GetDataFormatByInfrFomat turns grid date format codes into patterns of the
 * current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using Infragistics.WebUI.UltraWebGrid;
using log4net;

using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Utility;
using System.Data;

namespace talnerex.SPS.WebUI.Components.Controls.Grids.ExportData {
	public class XmlTableWriter {
		public void Transform(HttpResponse httpResponse, DataTable table, ColumnsCollection columns,
			XmlElement additionalXML, string xsltFileName, string contentType, int exportCodepage, string dispositionFileName) {
			Stream outputStream = new MemoryStream();
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.CheckCharacters = true;
			xwSettings.CloseOutput = true;
			xwSettings.ConformanceLevel = ConformanceLevel.Document;
			xwSettings.Indent = false;
			xwSettings.NewLineHandling = NewLineHandling.Replace;
			xwSettings.NewLineOnAttributes = true;
			xwSettings.OmitXmlDeclaration = false;

			// CloseOutput is true, so disposing the writer at the end of this using also closes
			// the MemoryStream. Rewinding it, transforming and writing the response must therefore
			// all happen inside the block.
			using(XmlWriter writer = XmlWriter.Create(outputStream, xwSettings)) {
				writer.WriteStartDocument(true);
				writer.WriteStartElement("Root");

				// The export kind comes from a substring of the stylesheet path; for example,
				// "...\GenericCSV.xslt" gives Csv. Of the kinds, only Csv changes how cells are
				// written.
				TransformType transformType = (xsltFileName.LastIndexOf("GenericCSV.xslt", StringComparison.Ordinal) != -1) ? TransformType.Csv :
					(xsltFileName.LastIndexOf("GenericExcel.xslt", StringComparison.Ordinal) != -1 ? TransformType.Excel :
					(xsltFileName.LastIndexOf("GenericXML.xslt", StringComparison.Ordinal) != -1 ? TransformType.PlainXml : TransformType.Unknown));
				
				
				if(columns != null) WriteColumns(writer, table, columns);
				if(table != null) WriteTable(writer, table, columns, transformType);
				// The table is disposed once its rows are written, so callers must not use it
				// after Transform.
				if(table != null) table.Dispose();

				if(additionalXML != null) {
					// Each child is cast to XmlElement, so additionalXML is expected to hold only
					// element children. They are written after the Styles element.
					foreach(XmlElement node in additionalXML.ChildNodes) node.WriteTo(writer);
					}

				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();

				// Rewound so the transformation reads the document from its start.
				outputStream.Position = 0;
				XsltCodePageHelper helper = new XsltCodePageHelper(xsltFileName, exportCodepage);
				using(Stream resultStream = TransfromUtility.TransformData(outputStream, helper.Prepare())) {
				resultStream.Position = 0;
				PreparePageResponce(httpResponse, resultStream, contentType, dispositionFileName);
				}
				}
			}
		/// <summary>
		/// Writes one element per exportable column, named by BaseColumnName, carrying its width, a
		/// type and the HTML-decoded header text. A column counts as exportable only if it has a
		/// base name, is visible and exists in the table, which is the same test WriteTable uses.
		/// </summary>
		public static void WriteColumns(XmlWriter writer, DataTable table, ColumnsCollection columns) {
			writer.WriteStartElement("Columns");
			foreach(UltraGridColumn col in columns) {
				// only exportable columns
				if(!string.IsNullOrEmpty(col.BaseColumnName) && !col.Hidden && table.Columns.Contains(col.BaseColumnName)) {
					writer.WriteStartElement(col.BaseColumnName);
					writer.WriteStartAttribute("width");
					writer.WriteString(col.Width.ToString());
					writer.WriteEndAttribute();
					writer.WriteStartAttribute("type");
					string curColumnName = col.BaseColumnName + "__CC";
					// A companion column with a "__CC" suffix marks currency data: for a column
					// "Amount", a table column "Amount__CC" makes the type "System.Currency"
					// instead of the grid's DataType.
					if (table.Columns.Contains(curColumnName))
					{
						writer.WriteString("System.Currency");
					}
					else
					{
						writer.WriteString(col.DataType);  
					}
					
					writer.WriteEndAttribute();
					writer.WriteValue(WebUtility.HtmlDecode(col.HeaderText));
					writer.WriteEndElement();
					}
				}
			writer.WriteEndElement();
			}

	/// <summary>
	/// Passing Unknown means the CSV separator cleanup in the other overload is never applied.
	/// </summary>
	public static void WriteTable(XmlWriter writer, DataTable table, ColumnsCollection columns) {
      WriteTable(writer, table, columns, TransformType.Unknown);
			}

	/// <summary>
	/// Writes a DocumentElement with one element per row, named by the table name, holding one
	/// element per exportable column, then a Styles list. Each distinct date or currency format
	/// gets a numeric ID, kept in styles and referenced by the cell's Format attribute. IDs start
	/// at 28 and step by 2, so the first three formats get "28", "30" and "32", and a repeated
	/// format reuses its ID.
	/// </summary>
	public static void WriteTable(XmlWriter writer, DataTable table, ColumnsCollection columns, TransformType transformType) {
			Dictionary<string, string> styles = new Dictionary<string, string>();
			const int firstStyleID = 28;
			int nextFormatStyleID = firstStyleID;
			writer.WriteStartElement("DocumentElement");

			foreach(DataRow dataRow in table.Rows) {
				writer.WriteStartElement(table.TableName);

				foreach(UltraGridColumn col in columns) {
					// only exportable columns
					if(!string.IsNullOrEmpty(col.BaseColumnName) &&	!col.Hidden && dataRow.Table.Columns.Contains(col.BaseColumnName)) {
						writer.WriteStartElement(col.BaseColumnName);

						if(col.DataType == "System.DateTime") {
							try {
								if(dataRow[col.BaseColumnName] is DateTime) {
									DateTime value = (DateTime)dataRow[col.BaseColumnName];
									string format = string.Empty;
									if(string.IsNullOrEmpty(col.Format)) {
										// With no column format, "G" is used and the "tt"
										// designator becomes "AM/PM"; in en-US, "M/d/yyyy h:mm:ss
										// tt" becomes "M/d/yyyy h:mm:ss AM/PM".
										format = GetDataFormatByInfrFomat("G").Replace(" tt", " AM/PM");
										} else {
										// The "_UTC_" marker is stripped before the lookup, so
										// "g_UTC_" maps like "g".
										format = GetDataFormatByInfrFomat(col.Format.Replace("_UTC_", string.Empty)).Replace(" tt", " AM/PM");
										}
									// The Format attribute has to be written before WriteValue,
									// because an XmlWriter cannot add attributes once element
									// content has started.
									if(styles.ContainsKey(format)) writer.WriteAttributeString("Format", styles[format]);
									else {
										writer.WriteAttributeString("Format", styles[format] = nextFormatStyleID.ToString());
										nextFormatStyleID += 2;
										}

									// Values whose column format ends with "_UTC_" are written
									// unchanged; all others go through
									// ConvertHelper.UTCtoLocalTime first. Both use the same
									// culture-independent pattern.
									if(col.Format != null && col.Format.EndsWith("_UTC_")) writer.WriteValue(value.ToString("yyyy-MM-ddTHH:mm:ss"));
									else writer.WriteValue(ConvertHelper.UTCtoLocalTime(value).ToString("yyyy-MM-ddTHH:mm:ss"));
									} else {
									// A non-DateTime cell in a date column, such as DBNull, is
									// written with ToString, and so is any cell whose formatting
									// above throws.
									writer.WriteValue(dataRow[col.BaseColumnName].ToString());
									}
								} catch(Exception) {
								writer.WriteValue(dataRow[col.BaseColumnName].ToString());
								}
							} else {
							// Decimal and Single columns never get a Format attribute here. Any
							// other type gets one only when a "__CC" currency column exists, using
							// the row-specific format from ExportHelper.GetCurrencyFormat.
							switch(col.DataType) {
								case "System.Decimal":
								case "System.Single":
									break;
								default:
                  string currencyColName = col.BaseColumnName + "__CC";
                  if (table.Columns.Contains(currencyColName))
                  {
                    string format = talnerex.SPS.Utility.Export.ExportHelper.GetCurrencyFormat(dataRow, col.Format, currencyColName);
                    if (styles.ContainsKey(format)) writer.WriteAttributeString("Format", styles[format]);
                    else
                    {
                      writer.WriteAttributeString("Format", styles[format] = nextFormatStyleID.ToString());
                      nextFormatStyleID += 2;
                    }
                  }
                  break;
                  }

							if(col.DataType == "System.String" && dataRow[col.BaseColumnName] != DBNull.Value) {
								string value = dataRow[col.BaseColumnName] as string;
								// A null or empty string leaves the element empty.
								if (!string.IsNullOrEmpty(value))
								{
									if (transformType == TransformType.Csv)
									{
										// For CSV, any of the token characters triggers the
										// cleanup, which turns line breaks, semicolons and commas
										// into spaces: "a,b\r\nc" becomes "a b c".
										if (value.IndexOfAny(CsvTokens) >= 0)
										{
											value = value.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace(";", " ").Replace(",", " ");
										}
									}

									// Longer values are cut to MaxCellLength characters, and the
									// log records only their first five characters.
									if (value.Length > MaxCellLength)
									{
										_log.InfoFormat(GRM.GetString(typeof(XmlTableWriter), "MaxLengthOverflow"), MaxCellLength, value.Substring(0, 5));
										writer.WriteValue(value.Substring(0, MaxCellLength));
									}
									else
									{
										writer.WriteValue(value);
									}
								}
							} else {
								// Non-string values and DBNull strings are formatted with the
								// invariant culture, so 1234.5m is written as "1234.5" whatever
								// the thread culture, and DBNull becomes an empty string.
								writer.WriteValue(string.Format(NumberFormatInfo.InvariantInfo, "{0}", dataRow[col.BaseColumnName]));
								}
							}
						writer.WriteEndElement();
						}
					}
				writer.WriteEndElement();
				}
			writer.WriteEndElement();
			// Write Styles
			writer.WriteStartElement("Styles");
			foreach(KeyValuePair<string, string> style in styles) {
				writer.WriteStartElement("Style");
				writer.WriteAttributeString("id", style.Value);
				writer.WriteValue(style.Key);
				writer.WriteEndElement();
				}

			writer.WriteEndElement();
			}

		/// <summary>
		/// Maps a single-letter standard date format code to the matching pattern of the current
		/// thread culture, so exported dates follow the request's culture. Any other string, such
		/// as a custom pattern, is returned unchanged.
		/// </summary>
		public static string GetDataFormatByInfrFomat(string infrFormat) {
			switch(infrFormat) {
				case "d":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
				case "D":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern;
				case "f":
					return string.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern,
						Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
				case "F":
					return string.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern,
						Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern);
				case "g":
					return string.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern,
						Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
				case "G":
					return string.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern,
						Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern);
				case "m":
				case "M":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthDayPattern;
				case "r":
				case "R":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.RFC1123Pattern;
				case "s":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.SortableDateTimePattern;
				case "t":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
				case "T":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
				case "u":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.SortableDateTimePattern;
				case "U":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.UniversalSortableDateTimePattern;
				case "y":
				case "Y":
					return Thread.CurrentThread.CurrentCulture.DateTimeFormat.YearMonthPattern;
				default:
					return infrFormat;
				}
			}

		/// <summary>
		/// Sends the stream as an attachment whose header carries the file name and byte size, then
		/// ends the response, so nothing is written after this call.
		/// </summary>
		private static void PreparePageResponce(HttpResponse response, Stream stream, string contentType,
			string dispositionFileName) {
			// prepare response
			long size = stream.Length;
			response.AddHeader("content-disposition", string.Format("attachment;filename={0};size={1}",
				dispositionFileName, size));

			response.ContentType = contentType;
			// Clear drops page output already buffered, so only the exported bytes follow.
			response.Clear();

			// write response
			int BufferSize = 100000;
			byte[] buffer = new byte[BufferSize];
			stream.Position = 0;
			int numbytes;

			while((numbytes = stream.Read(buffer, 0, BufferSize)) > 0) {
				// BinaryWrite sends a whole array, so a short last read is copied into an array of
				// exactly that size: a 250000-byte stream goes out as 100000, 100000 and 50000
				// bytes.
				if(numbytes < BufferSize) {
					byte[] newbuffer = new byte[numbytes];
					Array.Copy(buffer, newbuffer, numbytes);
					response.BinaryWrite(newbuffer);
					} else response.BinaryWrite(buffer);
				}

			// end response
			response.End();
			}

		public static readonly int MaxCellLength = 32767;
		private static readonly ILog _log = LoggerManager.GetLogger();
    /// <summary>
    /// Characters that trigger the separator cleanup of string cells in CSV export.
    /// </summary>
    private static readonly char[] CsvTokens = new[] { '"', ',', '\n', '\r', ';' };
    }

  /// <summary>
  /// determines xslt-encoding and replaces it appropriately
  /// </summary>
	internal class XsltCodePageHelper {
		private string _xsltFileName;
		private int _exportCodepage;

		public XsltCodePageHelper(string xsltFileName, int exportCodepage) {
			_xsltFileName = xsltFileName;
			_exportCodepage = exportCodepage;
			}

		/// <summary>
		/// Loads the XSLT and sets the encoding attribute of the first xsl:output element that has
		/// one to the header name of the export code page, for instance "Windows-1252" for 1252. It
		/// then returns a reader over the edited text. A stylesheet without such an element is
		/// returned unchanged.
		/// </summary>
		public XmlReader Prepare() {
			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
			// Binds the "xsl" prefix to the XSLT namespace, so the XPath in Search matches
			// whatever prefix the file itself uses.
			namespaceManager.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");

			XmlDocument xsltDocument = new XmlDocument();
			xsltDocument.Load(_xsltFileName);

			XmlNode encodingOutputNode = Search(xsltDocument, namespaceManager);
			if(encodingOutputNode != null) encodingOutputNode.Attributes["encoding"].Value = Encoding.GetEncoding(_exportCodepage).HeaderName;
			return new XmlTextReader(new StringReader(xsltDocument.OuterXml));
			}

		private XmlNode Search(XmlDocument data, XmlNamespaceManager namespaceManager) {
			string searchingPath = "/xsl:stylesheet/xsl:output[@encoding]";
			return data.SelectSingleNode(searchingPath, namespaceManager);
			}
		}
	}

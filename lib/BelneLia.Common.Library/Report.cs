using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Builds an HTML report through an XmlWriter: document, sections, tables, paragraphs and
	/// bullets. Every Begin call opens an element that the matching End call closes; callers may
	/// also write their own elements through XmlWriter. Save writes the page, Show opens it.
	/// </summary>
	public class Report
	{
		private const string StyleSheet =
			"body{font-family:Segoe UI,Arial,sans-serif;font-size:10pt;}" +
			"table{border-collapse:collapse;}" +
			"th,td{border:1px solid #c0c0c0;padding:2px 4px;vertical-align:top;text-align:left;}" +
			"th{background-color:#e0e0e0;}" +
			".dataTableCellSmall{font-size:8pt;}" +
			".footer{font-size:8pt;color:gray;}";

		private readonly StringBuilder _text = new StringBuilder();
		private readonly XmlWriter _writer;
		private int _sectionDepth;
		private bool _ended;
		private string _fileName;

		public Report()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			settings.Indent = true;
			_writer = XmlWriter.Create(_text, settings);
			IncludeFooter = true;
		}

		/// <summary>
		/// The writer of the page, for elements the report has no call for.
		/// </summary>
		public XmlWriter XmlWriter
		{
			get { return _writer; }
		}

		/// <summary>
		/// Whether DocumentEnd adds a line with the time and machine of the report (default true).
		/// </summary>
		public bool IncludeFooter { get; set; }

		public void DocumentBegin(string title)
		{
			_writer.WriteStartElement("html");
			_writer.WriteStartElement("head");
			_writer.WriteStartElement("meta");
			_writer.WriteAttributeString("charset", "utf-8");
			_writer.WriteEndElement();
			_writer.WriteElementString("title", title);
			_writer.WriteElementString("style", StyleSheet);
			_writer.WriteEndElement();
			_writer.WriteStartElement("body");
			_writer.WriteElementString("h1", title);
		}

		/// <summary>
		/// Adds the footer if wanted and closes every element still open.
		/// </summary>
		public void DocumentEnd()
		{
			if (IncludeFooter)
			{
				_writer.WriteStartElement("p");
				_writer.WriteAttributeString("class", "footer");
				_writer.WriteString(string.Format(CultureInfo.CurrentCulture, "Created {0} on {1}.", DateTime.Now, Environment.MachineName));
				_writer.WriteEndElement();
			}
			_writer.WriteEndDocument();
			_writer.Flush();
			_ended = true;
		}

		/// <summary>
		/// A titled part of the document; nested sections get smaller headings.
		/// </summary>
		public void SectionBegin(string title)
		{
			_sectionDepth++;
			_writer.WriteStartElement("div");
			_writer.WriteElementString("h" + Math.Min(_sectionDepth + 1, 6).ToString(CultureInfo.InvariantCulture), title);
		}

		public void SectionEnd()
		{
			_sectionDepth--;
			_writer.WriteEndElement();
		}

		public void TableBegin()
		{
			_writer.WriteStartElement("table");
		}

		public void TableEnd()
		{
			_writer.WriteEndElement();
		}

		public void RowBegin()
		{
			_writer.WriteStartElement("tr");
		}

		public void RowEnd()
		{
			_writer.WriteEndElement();
		}

		/// <summary>
		/// A whole row, one cell a value.
		/// </summary>
		public void Row(params string[] cells)
		{
			RowBegin();
			foreach (string cell in cells)
			{
				Cell(cell);
			}
			RowEnd();
		}

		/// <summary>
		/// A heading cell.
		/// </summary>
		public void Head(string text)
		{
			_writer.WriteElementString("th", text);
		}

		public void CellBegin()
		{
			_writer.WriteStartElement("td");
		}

		public void CellEnd()
		{
			_writer.WriteEndElement();
		}

		public void Cell(string text)
		{
			_writer.WriteElementString("td", text);
		}

		/// <summary>
		/// Sets the CSS style of the element just begun.
		/// </summary>
		public void Style(string style)
		{
			_writer.WriteAttributeString("style", style);
		}

		public void Para(string text)
		{
			_writer.WriteElementString("p", text);
		}

		public void ParaBegin()
		{
			_writer.WriteStartElement("p");
		}

		public void ParaEnd()
		{
			_writer.WriteEndElement();
		}

		public void BulletBegin()
		{
			_writer.WriteStartElement("ul");
		}

		public void BulletEnd()
		{
			_writer.WriteEndElement();
		}

		/// <summary>
		/// One bullet of a list begun with BulletBegin.
		/// </summary>
		public void Item(string text)
		{
			_writer.WriteElementString("li", text);
		}

		public void Text(string text)
		{
			_writer.WriteString(text);
		}

		/// <summary>
		/// A line break in running text.
		/// </summary>
		public void Break()
		{
			_writer.WriteStartElement("br");
			_writer.WriteEndElement();
		}

		/// <summary>
		/// A new line inside preformatted text.
		/// </summary>
		public void NewLine()
		{
			_writer.WriteString("\n");
		}

		/// <summary>
		/// A hyperlink with the given text.
		/// </summary>
		public void LinkTo(string text, string link)
		{
			_writer.WriteStartElement("a");
			_writer.WriteAttributeString("href", link);
			_writer.WriteString(text);
			_writer.WriteEndElement();
		}

		/// <summary>
		/// The image, embedded in the page at the given size; clicking it opens it at full size.
		/// </summary>
		public void ZoomView(Image image, string height, string width, string title)
		{
			string source;
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				source = "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
			}
			_writer.WriteStartElement("a");
			_writer.WriteAttributeString("href", source);
			_writer.WriteAttributeString("target", "_blank");
			_writer.WriteStartElement("img");
			_writer.WriteAttributeString("src", source);
			_writer.WriteAttributeString("height", height);
			_writer.WriteAttributeString("width", width);
			_writer.WriteAttributeString("alt", title);
			_writer.WriteAttributeString("title", title);
			_writer.WriteEndElement();
			_writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the page to the file, ending the document first if that has not been done.
		/// </summary>
		public void Save(string fileName)
		{
			if (!_ended)
			{
				DocumentEnd();
			}
			// HTML knows only void elements as empty tags, so <td /> and the like are written out.
			string page = Regex.Replace(_text.ToString(), @"<(?!(?:br|img|meta|hr)\b)(\w+)([^<>]*?) ?/>", "<$1$2></$1>");
			File.WriteAllText(fileName, "<!DOCTYPE html>" + Environment.NewLine + page, new UTF8Encoding(false));
			_fileName = fileName;
		}

		/// <summary>
		/// Opens the page in the system's viewer, saving it to a temporary file if it has not
		/// been saved.
		/// </summary>
		public void Show()
		{
			if (_fileName == null)
			{
				Save(Path.Combine(Path.GetTempPath(), "Report." + Guid.NewGuid().ToString("N") + ".html"));
			}
			Open(_fileName);
		}

		/// <summary>
		/// Opens a page in the system's viewer. Mono on Unix cannot shell-open a document (it tries
		/// to run it), so there the desktop's opener, xdg-open, is called.
		/// </summary>
		public static void Open(string fileName)
		{
			Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", "\"" + fileName + "\"") { UseShellExecute = false } : new ProcessStartInfo(fileName) { UseShellExecute = true });
		}
	}
}

/*
 * Stand-in for the PdfSharp.Xps converter, which no package registry serves. It writes a PDF with
 * one page for each fixed page of the XPS file's document, holding the text of that page's Glyphs
 * at their origins in the standard Helvetica font; it draws nothing else.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PdfSharp.Xps
{
	public static class XpsConverter
	{
		/// <summary>
		/// docIndex picks the fixed document of the XPS file's document sequence.
		/// </summary>
		public static void Convert(string xpsFileName, string pdfFileName, int docIndex)
		{
			var pages = new List<(double Width, double Height, string Content)>();
			using (var zip = ZipFile.OpenRead(xpsFileName))
			{
				var sequence = zip.Entries.First(entry => entry.FullName.EndsWith(".fdseq", StringComparison.OrdinalIgnoreCase)).FullName;
				var document = Resolve(sequence, Load(zip, sequence).Elements().Where(e => e.Name.LocalName == "DocumentReference").ElementAt(docIndex));
				foreach (var pageContent in Load(zip, document).Elements().Where(e => e.Name.LocalName == "PageContent"))
				{
					var page = Load(zip, Resolve(document, pageContent));
					double height = Number(page, "Height");
					var content = new StringBuilder();
					foreach (var glyphs in page.Descendants().Where(e => e.Name.LocalName == "Glyphs"))
					{
						// The origin is moved by the RenderTransform of the Glyphs and of each Canvas
						// that holds them; XPS units are 1/96 inch, PDF points 1/72.
						double x = Number(glyphs, "OriginX"), y = Number(glyphs, "OriginY");
						foreach (var transform in glyphs.AncestorsAndSelf().Select(e => (string)e.Attribute("RenderTransform")).Where(t => t != null))
						{
							var m = transform.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
							(x, y) = (m[0] * x + m[2] * y + m[4], m[1] * x + m[3] * y + m[5]);
						}
						var text = ((string)glyphs.Attribute("UnicodeString") ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
						if (text.StartsWith("{}"))
							text = text.Substring(2);
						content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0:0.##} Tf {1:0.##} {2:0.##} Td ({3}) Tj ET\n", Number(glyphs, "FontRenderingEmSize") * 0.75, x * 0.75, (height - y) * 0.75, text);
					}
					pages.Add((Number(page, "Width") * 0.75, height * 0.75, content.ToString()));
				}
			}
			WritePdf(pdfFileName, pages);
		}

		private static XElement Load(ZipArchive zip, string entryName)
		{
			using (var stream = zip.GetEntry(entryName).Open())
				return XDocument.Load(stream).Root;
		}

		/// <summary>The zip entry that the element's Source names, relative to the part that holds it.</summary>
		private static string Resolve(string partName, XElement element)
		{
			var uri = new Uri(new Uri("http://xps/" + partName), (string)element.Attribute("Source"));
			return Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
		}

		private static double Number(XElement element, string attribute) =>
			double.Parse((string)element.Attribute(attribute) ?? "0", CultureInfo.InvariantCulture);

		/// <summary>
		/// Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream for each page.
		/// </summary>
		private static void WritePdf(string pdfFileName, List<(double Width, double Height, string Content)> pages)
		{
			var latin1 = Encoding.GetEncoding("iso-8859-1");
			var objects = new List<string>
			{
				"<< /Type /Catalog /Pages 2 0 R >>",
				$"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((p, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
			};
			foreach (var page in pages)
			{
				objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>", page.Width, page.Height, objects.Count + 2));
				objects.Add($"<< /Length {latin1.GetByteCount(page.Content)} >>\nstream\n{page.Content}endstream");
			}

			using (var output = new MemoryStream())
			{
				void Write(string text)
				{
					var bytes = latin1.GetBytes(text);
					output.Write(bytes, 0, bytes.Length);
				}

				Write("%PDF-1.4\n");
				var offsets = new List<long>();
				for (int i = 0; i < objects.Count; i++)
				{
					offsets.Add(output.Position);
					Write($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
				}
				long xref = output.Position;
				Write($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
				foreach (var offset in offsets)
					Write($"{offset:D10} 00000 n \n");
				Write($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
				File.WriteAllBytes(pdfFileName, output.ToArray());
			}
		}
	}
}

// Stand-in for Telerik Reporting (not served here): ReportProcessor, written from its callers in src/.
// Runs the report's query on PostgreSQL (Npgsql, the database standing in here) through the report's
// ConnectionString and lays the rows out as a table: "PDF" through PDFsharp, "XLSX" as a one-sheet workbook.
using System.Collections;
using System.Globalization;
using System.IO.Compression;
using System.Security;
using System.Text;
using Npgsql;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace Telerik.Reporting.Processing
{
    public class RenderingResult
    {
        public byte[] DocumentBytes { get; init; }
    }

    public class ReportProcessor
    {
        /// <summary>
        /// Telerik supports many rendering formats and reads device settings from deviceInfo. This
        /// processor ignores deviceInfo, accepts only PDF and XLSX in any letter case, and throws
        /// NotSupportedException for every other format.
        /// </summary>
        public RenderingResult RenderReport(string format, InstanceReportSource reportSource, Hashtable deviceInfo)
        {
            Report report = reportSource.ReportDocument;
            (string[] columns, List<object[]> rows) = Run(report, reportSource.Parameters);
            byte[] bytes = format.ToUpperInvariant() switch
            {
                "PDF" => Pdf(report.Name, columns, rows),
                "XLSX" => Xlsx(columns, rows),
                _ => throw new NotSupportedException($"Format '{format}' is not supported."),
            };
            return new RenderingResult { DocumentBytes = bytes };
        }

        private static (string[], List<object[]>) Run(Report report, Dictionary<string, object> given)
        {
            // Package defaults are overridden by the given values, with names compared ignoring
            // case, and every parameter is passed to the query as @Name. Type, AllowNull,
            // AllowBlank and MultiValue are not checked here, unlike Telerik, which validates
            // parameter values before processing.
            Dictionary<string, object> values = report.ReportParameters.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> value in given)
            {
                values[value.Key] = value.Value;
            }
            using NpgsqlConnection connection = new(report.ConnectionString);
            connection.Open();
            using NpgsqlCommand command = new(report.Query, connection);
            foreach (KeyValuePair<string, object> value in values)
            {
                command.Parameters.AddWithValue(value.Key, value.Value ?? DBNull.Value);
            }
            using NpgsqlDataReader reader = command.ExecuteReader();
            string[] columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            List<object[]> rows = new();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return (columns, rows);
        }

        private static string Text(object value) => Convert.ToString(value is DBNull ? null : value, CultureInfo.CurrentCulture) ?? "";

        /// <summary>
        /// There is no report layout as in Telerik: each column gets an equal share of the page
        /// width, with cells clipped 4 points short of the next column, and each new page repeats
        /// the bold header row.
        /// </summary>
        private static byte[] Pdf(string title, string[] columns, List<object[]> rows)
        {
            if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
            {
                GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
            }
            XFont font = new("Arial", 9), bold = new("Arial", 9, XFontStyleEx.Bold);
            using PdfDocument document = new();
            const double margin = 36, line = 14;
            PdfPage page = document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);
            double width = (page.Width.Point - 2 * margin) / Math.Max(1, columns.Length), y = margin + 28;
            gfx.DrawString(title ?? "", new XFont("Arial", 14, XFontStyleEx.Bold), XBrushes.Black, new XPoint(margin, margin), XStringFormats.TopLeft);
            void DrawRow(object[] row, XFont rowFont)
            {
                for (int c = 0; c < row.Length; c++)
                {
                    XRect cell = new(margin + c * width, y, width - 4, line);
                    gfx.Save();
                    gfx.IntersectClip(cell);
                    gfx.DrawString(Text(row[c]), rowFont, XBrushes.Black, cell, XStringFormats.TopLeft);
                    gfx.Restore();
                }
                y += line;
            }
            DrawRow(columns, bold);
            foreach (object[] row in rows)
            {
                if (y + line > page.Height.Point - margin)
                {
                    gfx.Dispose();
                    page = document.AddPage();
                    gfx = XGraphics.FromPdfPage(page);
                    y = margin;
                    DrawRow(columns, bold);
                }
                DrawRow(row, font);
            }
            gfx.Dispose();
            using MemoryStream stream = new();
            document.Save(stream);
            return stream.ToArray();
        }

        private static byte[] Xlsx(string[] columns, List<object[]> rows)
        {
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships", type = "application/vnd.openxmlformats-officedocument.spreadsheetml.";
            StringBuilder sheet = new("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            foreach (object[] row in rows.Prepend(columns))
            {
                sheet.Append("<row>");
                foreach (object value in row)
                {
                    sheet.Append(value is int or long or short or decimal or double or float
                        ? $"<c><v>{Convert.ToString(value, CultureInfo.InvariantCulture)}</v></c>"
                        : $"<c t=\"inlineStr\"><is><t>{SecurityElement.Escape(Text(value))}</t></is></c>");
                }
                sheet.Append("</row>");
            }
            sheet.Append("</sheetData></worksheet>");
            using MemoryStream stream = new();
            using (ZipArchive zip = new(stream, ZipArchiveMode.Create, true))
            {
                void Add(string name, string xml)
                {
                    using StreamWriter writer = new(zip.CreateEntry(name).Open());
                    writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
                }
                Add("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + $"<Override PartName=\"/xl/workbook.xml\" ContentType=\"{type}sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"{type}worksheet+xml\"/></Types>");
                Add("_rels/.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Add("xl/workbook.xml", $"<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"{rel}\"><sheets><sheet name=\"Report\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Add("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                Add("xl/worksheets/sheet1.xml", sheet.ToString());
            }
            return stream.ToArray();
        }
    }
}

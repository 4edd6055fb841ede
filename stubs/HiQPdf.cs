// Stand-in for HiQPdf, a Windows HTML to PDF renderer that is not served: it lays the HTML's
// visible text (read with HtmlAgilityPack) on pages of the size, orientation and margins asked for,
// with the iTextSharp port. It lays out no CSS, images or scripts, and checks no serial number.
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace HiQPdf
{
    public enum PdfPageSize
    {
        A4,
        A5,
    }

    public enum PdfPageOrientation
    {
        Portrait,
        Landscape,
    }

    public enum ConversionTriggerMode
    {
        WaitTime,
    }

    public class PdfMargins
    {
        public float Top { get; set; }
        public float Bottom { get; set; }
    }

    public class PdfDocumentOptions
    {
        public PdfPageSize PageSize { get; set; } = PdfPageSize.A4;
        public PdfPageOrientation PageOrientation { get; set; } = PdfPageOrientation.Portrait;
        public PdfMargins Margins { get; set; } = new PdfMargins();
        public bool FitPageWidth { get; set; }
        public bool FitPageHeight { get; set; }
    }

    public class HtmlToPdf
    {
        public string SerialNumber { get; set; }
        public int BrowserWidth { get; set; }
        public ConversionTriggerMode TriggerMode { get; set; }
        public PdfDocumentOptions Document { get; set; } = new PdfDocumentOptions();

        /// <summary>
        /// In this stub baseUrl is ignored, so relative links and resources are not resolved,
        /// unlike HiQPdf, which loads them against it; BrowserWidth, TriggerMode and the fit
        /// options have no effect either.
        /// </summary>
        public byte[] ConvertHtmlToMemory(string html, string baseUrl)
        {
            var page = Document.PageSize == PdfPageSize.A4 ? PageSize.A4 : PageSize.A5;
            if (Document.PageOrientation == PdfPageOrientation.Landscape)
            {
                page = page.Rotate();
            }
            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html ?? "");
            var textNodes = htmlDocument.DocumentNode.Descendants().OfType<HtmlTextNode>()
                .Where(n => !n.AncestorsAndSelf().Any(a => a.Name == "script" || a.Name == "style" || a.Name == "head"));

            using (var ms = new MemoryStream())
            {
                var pdf = new iTextSharp.text.Document(page, 36, 36, Document.Margins.Top, Document.Margins.Bottom);
                var writer = PdfWriter.GetInstance(pdf, ms);
                pdf.Open();
                writer.PageEmpty = false;
                foreach (var node in textNodes)
                {
                    var text = string.Join(" ", HtmlEntity.DeEntitize(node.Text).Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries));
                    if (text.Length > 0)
                    {
                        pdf.Add(new Paragraph(text, FontFactory.GetFont(FontFactory.HELVETICA, 10)));
                    }
                }
                pdf.Close();
                return ms.ToArray();
            }
        }
    }
}

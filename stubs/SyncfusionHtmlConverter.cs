// Stand-in for Syncfusion's HTML converter, a paid renderer that is not served: Convert lays the
// HTML's text on A4 portrait pages through the HiQPdf stand-in, and PdfDocument writes those bytes.
using System.IO;

namespace Syncfusion.HtmlConverter
{
    public class HtmlToPdfConverter
    {
        public Syncfusion.Pdf.PdfDocument Convert(string html, string baseUrl)
        {
            return new Syncfusion.Pdf.PdfDocument(new HiQPdf.HtmlToPdf().ConvertHtmlToMemory(html, baseUrl));
        }
    }
}

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        private readonly byte[] bytes;

        public PdfDocument(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public void Save(Stream stream)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        // Holds only its bytes, so there is nothing to release.
        public void Close(bool completely)
        {
        }
    }
}

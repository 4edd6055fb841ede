/*
 * Builds small test PDFs with iTextSharp and reads back the text of each page, so tests can
 * compare the pages a printing call writes with expected strings.
 */
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;

namespace EInvoiceBatchPrint.Tests
{
    /// <summary>
    /// Makes PDFs of one page per text ("" gives a page with no text) and reads back their pages.
    /// </summary>
    static class PdfHelper
    {
        public static byte[] Make(params string[] pageTexts)
        {
            using (var ms = new MemoryStream())
            {
                var document = new Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(document, ms);
                document.Open();
                foreach (var text in pageTexts)
                {
                    document.NewPage();
                    // Marking the page as used makes the next NewPage start a new page even when
                    // nothing was added, so Make("a", "", "b") gives three pages.
                    writer.PageEmpty = false;
                    if (text != "")
                    {
                        document.Add(new Paragraph(text));
                    }
                }
                document.Close();
                return ms.ToArray();
            }
        }

        public static string[] PageTexts(byte[] pdf)
        {
            var reader = new PdfReader(pdf);
            // A fresh strategy is needed for each page because a strategy keeps appending to its
            // text and would carry earlier pages into later ones.
            return Enumerable.Range(1, reader.NumberOfPages)
                .Select(i => PdfTextExtractor.GetTextFromPage(reader, i, new LocationTextExtractionStrategy()))
                .ToArray();
        }
    }
}

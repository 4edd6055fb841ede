// Stand-in: members of iTextSharp 5 that the served port iTextSharp.LGPLv2.Core (iTextSharp 4.1.6)
// lacks. PdfCopy.AddDocument and a plain text extractor, written on the port's own classes.
using System.Collections.Generic;
using System.Text;

namespace iTextSharp.text.pdf
{
    public static class PdfCopyExtensions
    {
        /// <summary>
        /// Adds every page of reader, in order, to the copy.
        /// </summary>
        public static void AddDocument(this PdfCopy copy, PdfReader reader)
        {
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                copy.AddPage(copy.GetImportedPage(reader, page));
            }
            copy.FreeReader(reader);
        }
    }
}

namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// Collects the strings that a page's content stream shows, one line per text object.
    /// </summary>
    public class LocationTextExtractionStrategy
    {
        internal readonly StringBuilder Text = new StringBuilder();
    }

    public static class PdfTextExtractor
    {
        /// <summary>
        /// The text shown by the Tj, TJ, ' and " operators of the page's content stream; the strings
        /// are read in PDFDocEncoding, or UTF-16 where they start with its byte order mark.
        /// </summary>
        public static string GetTextFromPage(PdfReader reader, int pageNumber, LocationTextExtractionStrategy strategy)
        {
            var parser = new PdfContentParser(new PrTokeniser(reader.GetPageContent(pageNumber)));
            var operands = new List<PdfObject>();
            while (parser.Parse(operands).Count > 0)
            {
                string op = operands[operands.Count - 1].ToString();
                if (op == "ET")
                {
                    strategy.Text.Append('\n');
                }
                else if (op == "Tj" || op == "'" || op == "\"" || op == "TJ")
                {
                    var shown = operands[operands.Count - 2];
                    var items = shown.IsArray() ? ((PdfArray)shown).ArrayList : new List<PdfObject> { shown };
                    foreach (var item in items)
                    {
                        if (item.IsString())
                        {
                            strategy.Text.Append(((PdfString)item).ToUnicodeString());
                        }
                    }
                }
            }
            return strategy.Text.ToString().Trim();
        }
    }
}

/*
 * Renders invoice HTML through Utilities and checks the page size, page texts and file names of
 * the PDFs it writes. Each test sets the PrintingInfo fields its call reads before calling, and
 * reads the results back with PdfReader and PdfHelper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EInvoiceBatchPrint.DTO;
using EInvoiceBatchPrint.Utils;
using iTextSharp.text.pdf;
using Syncfusion.HtmlConverter;
using Xunit;

namespace EInvoiceBatchPrint.Tests
{
    /// <summary>
    /// The jobs that render HTML; one class, so that the static PrintingInfo is not shared between
    /// tests that run at once.
    /// </summary>
    public class PdfRenderingTests
    {
        /// <summary>
        /// Asks the renderer to start a new page before this element, so one item's HTML can span
        /// several pages.
        /// </summary>
        private const string PageBreak = "<p style='page-break-before: always'/>";

        private static void AssertFirstPage(byte[] pdf, float width, float height, string text)
        {
            var size = new PdfReader(pdf).GetPageSizeWithRotation(1);
            // Sizes are in points, compared with zero decimals of precision;
            // GetPageSizeWithRotation applies the page's rotation, so an A5 landscape page reads
            // 595 wide and 420 high.
            Assert.Equal(width, size.Width, 0);
            Assert.Equal(height, size.Height, 0);
            Assert.Contains(text, PdfHelper.PageTexts(pdf)[0]);
        }

        [Fact]
        public void ConvertHtmlToMemoryGivesAnA5LandscapePageWithTheText()
        {
            var pdf = Utilities.ConvertHtmlToMemory("<html><body><h1>HÓA ĐƠN</h1><p>Total 150000</p></body></html>", "");

            // The test sets no PrintingInfo, so it expects A5 landscape whatever paper the shared
            // settings hold.
            AssertFirstPage(pdf, 595, 420, "Total 150000");
        }

        [Fact]
        public void ExecuteGenPdfBytesFollowsThePaperOfPrintingInfo()
        {
            PrintingInfo.paperSize = Constants.PaperSize.A4;
            PrintingInfo.paperLandscape = false;

            var pdf = Utilities.ExecuteGenPdfBytes("<p>Total 150000</p>", "");

            AssertFirstPage(pdf, 595, 842, "Total 150000");
        }

        [Fact]
        public void AddPrintStyleCentresVatTempOnlyWithoutAMargin()
        {
            Assert.Contains("margin: 0 auto", Utilities.AddPrintStyle("<style>.VATTEMP { width: 100%; }</style>"));

            var withMargin = "<style>.VATTEMP { margin: 5px; }</style>";
            Assert.Equal(withMargin, Utilities.AddPrintStyle(withMargin));
        }

        [Fact]
        public void ConvertHtmlToMemoryWtReturnWritesOnePdfPerInvoiceWithoutBlankPages()
        {
            PrintingInfo.taxCode = "0101234567";
            PrintingInfo.pattern = "01GTKT0/001";
            PrintingInfo.paperSize = Constants.PaperSize.A5;
            PrintingInfo.paperLandscape = true;
            // The HTML has three pages, and the last holds only a space; the check below expects
            // the published file to keep just the first two.
            var item = new QueueItem { html = "<p>Page one</p>" + PageBreak + "<p>Page two</p>" + PageBreak + "<p> </p>", baseUrl = "", invNo = "123", invId = "9001" };

            PrintingInfo.publishStatus = 1;
            // Both runs print the same item. With publishStatus 1 the name ends in invNo, with 0
            // it ends in invId, and the pattern loses its slash, so 01GTKT0/001 and 123 give
            // 0101234567_01GTKT0001_123.pdf.
            new Utilities().ConvertHtmlToMemoryWtReturn(item);
            PrintingInfo.publishStatus = 0;
            new Utilities().ConvertHtmlToMemoryWtReturn(item);

            var published = File.ReadAllBytes(Path.Combine(Constants.TEMP_PDF_FILES_PATH, "0101234567_01GTKT0001_123.pdf"));
            Assert.Equal(new[] { "Page one", "Page two" }, PdfHelper.PageTexts(published));
            Assert.True(File.Exists(Path.Combine(Constants.TEMP_PDF_FILES_PATH, "0101234567_01GTKT0001_9001.pdf")));
        }

        [Fact]
        public void ConvertPurchaseInvHtmlToMemoryWtReturnFillsByteDicAndThrowsAfterThreeAttempts()
        {
            PrintingInfo.taxCode = "0101234567";
            PrintingInfo.pattern = "01GTKT0/001";
            PrintingInfo.publishStatus = 1;
            // byteDic receives the PDF bytes, keyed by fileName when it is set and otherwise by
            // the name built as above.
            var utilities = new Utilities { byteDic = new Dictionary<string, byte[]>() };
            var named = new QueueItem { html = "<p>Purchase 1</p>", fileName = "purchase1.pdf" };
            var unnamed = new QueueItem { html = "<p>Purchase 2</p>", invNo = "124" };

            utilities.ConvertPurchaseInvHtmlToMemoryWtReturn(named, new HtmlToPdfConverter());
            utilities.ConvertPurchaseInvHtmlToMemoryWtReturn(unnamed, new HtmlToPdfConverter());

            Assert.Equal("Purchase 1", PdfHelper.PageTexts(utilities.byteDic["purchase1.pdf"])[0]);
            Assert.Equal("Purchase 2", PdfHelper.PageTexts(utilities.byteDic["0101234567_01GTKT0001_124.pdf"])[0]);

            var watch = Stopwatch.StartNew();
            // Printing a fileName already in byteDic is expected to fail with ArgumentException,
            // but only after three attempts with pauses between them, which is why the call is
            // timed.
            Assert.Throws<ArgumentException>(() => utilities.ConvertPurchaseInvHtmlToMemoryWtReturn(named, new HtmlToPdfConverter()));
            Assert.True(watch.ElapsedMilliseconds >= 1900, "two pauses between three attempts");
        }
    }
}

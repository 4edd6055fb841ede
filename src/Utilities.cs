/*
 * Collects the batch-print helpers: certificate revocation checks, DataContract byte
 * serialization, HTML-to-PDF rendering with HiQPdf and Syncfusion, PDF merging and blank-page
 * removal with iTextSharp, zip and raw Deflate packing, XML escaping and configuration lookups.
 * ConvertHtmlToMemoryWtReturn handles a queued invoice: it splits the HTML at page breaks, renders
 * each piece with ExecuteGenPdfBytes after AddPrintStyle, merges the pieces with MergeFiles, drops
 * empty pages with RemoveBlankPdfPages and writes a file. The purchase-invoice path stores each
 * PDF in the shared byteDic instead. Both paths read the static PrintingInfo settings for paper
 * size, orientation, tax code, pattern and publish status.
 */
using EInvoiceBatchPrint.DTO;
using HiQPdf;
using HtmlAgilityPack;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Syncfusion.HtmlConverter;
using System.Threading;

namespace EInvoiceBatchPrint.Utils
{
    class Utilities
    {
        //x509 cert relation
        public enum CertificateStatus
        {
            Good,
            Revoked,
            Unknown,
            Fail,
        }

        /// <summary>
        /// Builds the chain with offline revocation checking and the root excluded; AllFlags makes
        /// Build ignore verification errors, so its return value is not used and only ChainStatus
        /// and Verify decide the result.
        /// </summary>
        public static CertificateStatus VerifyCRL(X509Certificate2 _Cert)
        {
            X509Chain _Chain = new X509Chain();
            _Chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
            _Chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            _Chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
            _Chain.ChainPolicy.VerificationTime = DateTime.Now;

            _Chain.Build(_Cert);

            bool _HasPolicyErrors = false;
            bool _IsRevoked = false;
            bool _CRLCyclicOrUnknown = false;

            X509ChainStatus[] _Status = _Chain.ChainStatus;

            // The loop stops at the first Revoked, Cyclic or RevocationStatusUnknown entry, so
            // whichever comes first decides between Revoked and Unknown.
            foreach (X509ChainStatus _Stat in _Status)
            {
                if (_Stat.Status == X509ChainStatusFlags.Revoked)
                {
                    _IsRevoked = true;
                    break;
                }
                if (_Stat.Status == X509ChainStatusFlags.Cyclic || _Stat.Status == X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    _CRLCyclicOrUnknown = true;
                    break;
                }
            }

            // Good needs Verify to succeed and the chain to report no status at all; any other
            // status, such as NotTimeValid alone, falls through to Fail.
            if (_Cert.Verify() && !_HasPolicyErrors && _Status.Length == 0)
            {
                return CertificateStatus.Good;
            }
            else if (_HasPolicyErrors || _IsRevoked)
            {
                return CertificateStatus.Revoked;
            }
            else if (!_CRLCyclicOrUnknown)
            {
                return CertificateStatus.Fail;
            }
            return CertificateStatus.Unknown;
        }

        /// <summary>
        /// Output store for ConvertPurchaseInvHtmlToMemoryWtReturn, keyed by PDF file name; it must
        /// be assigned before that method runs, because it is both the target and the lock object.
        /// </summary>
        public Dictionary<string, byte[]> byteDic;

        /// <summary>
        /// Serializes with DataContractSerializer to XML bytes; read them back with FromByteArray
        /// using the same T. A null object gives null.
        /// </summary>
        public static byte[] ToByteArray<T>(T obj)
        {
            if (obj == null)
                return null;
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Null data yields default(T); otherwise the bytes must hold XML that
        /// DataContractSerializer for T can read, or ReadObject throws.
        /// </summary>
        public static T FromByteArray<T>(byte[] data)
        {
            if (data == null)
                return default(T);
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream(data))
            {
                object obj = serializer.ReadObject(ms);
                return (T)obj;
            }
        }

        /// <summary>
        /// Fixed A5 landscape layout at a 970-pixel browser width, unlike ExecuteGenPdfBytes, which
        /// follows PrintingInfo.
        /// </summary>
        public static byte[] ConvertHtmlToMemory(string html, string baseUrl)
        {
            HtmlToPdf htmlToPdfConverter = new HtmlToPdf();

            htmlToPdfConverter.SerialNumber = Constants.HiQ_KEY;

            htmlToPdfConverter.Document.PageSize = PdfPageSize.A5;
            htmlToPdfConverter.Document.PageOrientation = PdfPageOrientation.Landscape;

            htmlToPdfConverter.BrowserWidth = 970;

            htmlToPdfConverter.Document.Margins.Top = 20;
            htmlToPdfConverter.Document.Margins.Bottom = 10;
            htmlToPdfConverter.Document.FitPageWidth = true;

            byte[] pdfBuffer = htmlToPdfConverter.ConvertHtmlToMemory(AddPrintStyle(html), baseUrl);
            return pdfBuffer;
        }

        /// <summary>
        /// Expects a QueueItem; any other argument leaves item null and the first access throws.
        /// Writes the finished PDF to disk instead of returning it.
        /// </summary>
        public void ConvertHtmlToMemoryWtReturn(Object args)
        {
            QueueItem item = args as QueueItem;

            // The page-break paragraph is the split marker and is itself dropped; each piece is
            // rendered to a separate PDF, so a new page starts at every marker once they are
            // merged.
            String[] divHtmlPages = Regex.Split(item.html, "<p style='page-break-before: always'/>");
            IList<byte[]> iLstBytes = new List<byte[]>();
            foreach (var divHtml in divHtmlPages)
            {
                iLstBytes.Add(ExecuteGenPdfBytes(divHtml, item.baseUrl));
            }

            string invCode = "";
            // publishStatus 1 names the file by invNo; any other value uses invId.
            if (PrintingInfo.publishStatus == 1)
                invCode = item.invNo;
            else
                invCode = item.invId;

            // The name is taxCode_pattern_invCode.pdf with slashes removed from the pattern, e.g.
            // tax code 0100, pattern 01AB0/001 and code 15 give 0100_01AB0001_15.pdf.
            FileUtil.CreatePDFFile(Constants.TEMP_PDF_FILES_PATH + @"\" + PrintingInfo.taxCode + "_" + PrintingInfo.pattern.Replace("/", "") + "_" + invCode + ".pdf",
                RemoveBlankPdfPages(MergeFiles(iLstBytes)));
        }

        /// <summary>
        /// Up to three attempts, one second apart; an exception on the third attempt is rethrown.
        /// </summary>
        public void ConvertPurchaseInvHtmlToMemoryWtReturn(Object args, HtmlToPdfConverter htmlConverter)
        {
            int checkLoopTime = 0;
            bool passLoop = false;
            while (checkLoopTime < 3 && !passLoop)
            {
                checkLoopTime++;
                try
                {
                    QueueItem item = args as QueueItem;

                    string baseUrl = "";

                    // The converter comes from the caller; the document is saved into memory and
                    // closed before its bytes are stored.
                    Syncfusion.Pdf.PdfDocument doc = htmlConverter.Convert(item.html, baseUrl);
                    MemoryStream data = new MemoryStream();
                    doc.Save(data);
                    doc.Close(true);
                    byte[] pdfBuffer = data.ToArray();
                    data.Close();
                    data.Dispose();

                    string invCode = "";
                    if (PrintingInfo.publishStatus == 1)
                        invCode = item.invNo;
                    else
                        invCode = item.invId;
                    // Dictionary is not thread-safe, so adds are serialized on byteDic itself. A
                    // file name already present makes Add throw, and because every retry uses the
                    // same name, each attempt fails the same way.
                    lock (byteDic)
                    {
                        // A non-blank item.fileName takes precedence; otherwise the
                        // taxCode_pattern_invCode.pdf scheme of ConvertHtmlToMemoryWtReturn is
                        // used.
                        byteDic.Add(!string.IsNullOrWhiteSpace(item.fileName) ? item.fileName : PrintingInfo.taxCode + "_" + PrintingInfo.pattern.Replace("/", "") + "_" + invCode + ".pdf", pdfBuffer);
                    }

                    passLoop = true;
                } catch (Exception e)
                {
                    if (checkLoopTime == 3)
                    {
                        throw e;
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        //convert html with styles to memory
        public static byte[] ExecuteGenPdfBytes(string html, string baseUrl)
        {
            HtmlToPdf htmlToPdfConverter = new HtmlToPdf();

            htmlToPdfConverter.SerialNumber = Constants.HiQ_KEY;

            // A4 renders at a 1200 px browser width in landscape or 890 px in portrait; any other
            // paper size becomes A5 at 890 or 600 px. Margins are 25 top and 10 bottom either way.
            if (PrintingInfo.paperSize == Constants.PaperSize.A4)
            {
                htmlToPdfConverter.Document.PageSize = PdfPageSize.A4;
                htmlToPdfConverter.BrowserWidth = PrintingInfo.paperLandscape ? 1200 : 890;
                htmlToPdfConverter.Document.Margins.Top = 25;
                htmlToPdfConverter.Document.Margins.Bottom = 10;
            }
            else
            {
                htmlToPdfConverter.Document.PageSize = PdfPageSize.A5;
                htmlToPdfConverter.BrowserWidth = PrintingInfo.paperLandscape ? 890 : 600;
                htmlToPdfConverter.Document.Margins.Top = 25;
                htmlToPdfConverter.Document.Margins.Bottom = 10;
            }
            htmlToPdfConverter.TriggerMode = ConversionTriggerMode.WaitTime;

            htmlToPdfConverter.Document.PageOrientation =
                PrintingInfo.paperLandscape ? PdfPageOrientation.Landscape : PdfPageOrientation.Portrait;

            // Content is scaled to page width and height, except that the purchase-invoice tab
            // keeps only width fitting.
            htmlToPdfConverter.Document.FitPageWidth = true;
            htmlToPdfConverter.Document.FitPageHeight = true;

            if (PrintingInfo.tabSelected == TabDefinition.Tab_PurchaseInv)
            {
                htmlToPdfConverter.Document.FitPageHeight = false;

            }

            byte[] pdfBuffer = htmlToPdfConverter.ConvertHtmlToMemory(AddPrintStyle(html), baseUrl);
            return pdfBuffer;
        }

        //add margin: 0 auto to style of table .VATTEMP
        public static string AddPrintStyle(string html)
        {
            // Groups: 1 selector, 2 spaces and opening brace, 3 body without braces, 4 any
            // trailing "; " pairs, 5 closing brace. The body match is greedy, so a trailing "; "
            // usually stays in group 3.
            string pattern = @"(.VATTEMP)(\s*{)([^{}]*)(;\s)*(})";
            Regex regex = new Regex(pattern);

            MatchCollection matches = regex.Matches(html);

            if (matches.Count > 0)
            {
                int checkMargin = 0;

                foreach (Match match in matches)
                {
                    // Any matching rule that already sets margin leaves the HTML untouched;
                    // "margin\s*:" does not match margin-top, so only a plain margin declaration
                    // counts.
                    if (Regex.IsMatch(match.Value, @"margin\s*:"))
                    {
                        checkMargin = -1;
                    }
                }

                if (checkMargin != -1)
                {
                    // Only the first rule's text is rewritten, but Replace substitutes every
                    // identical copy: ".VATTEMP { width: 800px }" becomes ".VATTEMP { width: 800px
                    // ; margin: 0 auto;}".
                    string str = matches[0].Value;
                    string result = Regex.Replace(str,
                            pattern,
                            m => string.Format("{0}{1}{2}{3}{4}", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, "; margin: 0 auto;", m.Groups[5].Value)
                        );

                    html = html.Replace(str, result);
                }
            }

            return html;
        }

        //create zip file
        public static byte[] CreateZipFile(Dictionary<string, byte[]> files)
        {
            // Keys become entry names and values their contents; an empty dictionary gives an
            // empty archive.
            using (MemoryStream zipStream = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Update, false))
                {
                    foreach (var file in files)
                    {
                        ZipArchiveEntry zipEntry = archive.CreateEntry(file.Key);
                        using (MemoryStream fileStream = new MemoryStream(file.Value))
                        {
                            using (Stream zipEntryStream = zipEntry.Open())
                                fileStream.CopyTo(zipEntryStream);
                        }
                    }
                }
                // ToArray runs after the archive is disposed, which writes the zip's central
                // directory; MemoryStream.ToArray still works once the stream is closed.
                return zipStream.ToArray();
            }
        }

        // compress bytes data
        public static byte[] _Compress(byte[] data)
        {
            // Produces raw Deflate data with no zlib or gzip header; only _Decompress or another
            // raw Deflate reader can read it back.
            MemoryStream output = new MemoryStream();
            using (DeflateStream dstream = new DeflateStream(output, System.IO.Compression.CompressionLevel.Optimal))
            {
                dstream.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        //decompress bytes data
        public static byte[] _Decompress(byte[] data)
        {
            MemoryStream input = new MemoryStream();
            input.Write(data, 0, data.Length);
            MemoryStream output = new MemoryStream();

            // Rewinding is required: after Write the position sits at the end and the
            // DeflateStream would read nothing.
            input.Position = 0;

            using (DeflateStream dstream = new DeflateStream(input, CompressionMode.Decompress))
            {
                dstream.CopyTo(output);
            }
            return output.ToArray();
        }

        //merge bytes data
        public static byte[] MergeFiles(IList<byte[]> sourceFiles)
        {
            // Pages are copied in list order and in page order within each source, so the merged
            // file follows sourceFiles.
            Document document = new Document();

            using (MemoryStream ms = new MemoryStream())
            {
                PdfCopy copy = new PdfCopy(document, ms);

                document.Open();
                for (int i = 0; i < sourceFiles.Count; i++)
                {
                    PdfReader reader = new PdfReader(sourceFiles[i]);
                    int numberOfPages = reader.NumberOfPages;

                    for (int page = 1; page <= numberOfPages; page++)
                    {
                        PdfImportedPage importedPage = copy.GetImportedPage(reader, page);

                        PdfCopy.PageStamp stamp = copy.CreatePageStamp(importedPage);
                        stamp.AlterContents();

                        copy.AddPage(importedPage);
                    }

                    // FreeReader releases the copier's hold on this reader's data once its pages
                    // are written.
                    copy.FreeReader(reader);

                    reader.Close();
                }
                document.Close();
                return ms.ToArray();
            }
        }

        //process some xml characters
        public static string processXmlChar(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return data;
            }
            // & is replaced first so the ampersands of entities added later are not escaped again:
            // "a<b & 5%" becomes "a&lt;b &amp; 5&#37;". Null or blank input is returned unchanged.
            data = data.Replace("&", "&amp;");
            data = data.Replace(">", "&gt;");
            data = data.Replace("<", "&lt;");
            data = data.Replace("%", "&#37;");
            data = data.Replace("'", "&apos;");
            return data;
        }

        public static string formatNumber(decimal number)
        {
            // Up to five decimals, rounded, with trailing zeros dropped, no grouping and the
            // current culture's separator: 1234.500 gives "1234.5", 2.1234567 gives "2.12346".
            return number.ToString("0.#####");
        }

        public static byte[] RemoveBlankPdfPages(byte[] pdfSourceFile)
        {
            PdfReader reader = new PdfReader(pdfSourceFile);
            RandomAccessFileOrArray raf = new RandomAccessFileOrArray(pdfSourceFile);
            Document document = new Document(reader.GetPageSizeWithRotation(1));

            using (MemoryStream ms = new MemoryStream())
            {
                PdfCopy writer = new PdfCopy(document, ms);
                document.Open();
                PdfImportedPage page = null;
                for (int i = 1; i <= reader.NumberOfPages; i++)
                {
                    // Is there really anything on this page?
                    byte[] content = reader.GetPageContent(i, raf);
                    MemoryStream cstream = new MemoryStream();
                    cstream.Write(content, 0, content.Length);
                    // A page is kept only if its content stream is longer than 20 bytes and text
                    // extraction returns at least one character, so pages with only images or
                    // drawings are dropped too; cstream serves only to measure the length.
                    if (cstream.Length > 20 && !String.IsNullOrEmpty(PdfTextExtractor.GetTextFromPage(reader, i, new LocationTextExtractionStrategy())))
                    {
                        page = writer.GetImportedPage(reader, i);
                        writer.AddPage(page);
                    }
                    cstream.Close();
                }
                document.Close();
                writer.Close();
                raf.Close();
                reader.Close();
                return ms.ToArray();
            }
        }

        public static string GetConfigValue(string key)
        {
            try
            {
                // Wraps any exception from AppSettings in one whose message names the key.
                return System.Configuration.ConfigurationManager.AppSettings[key];
            }
            catch (Exception e)
            {
                throw new Exception("Cấu hình " + key + " không tồn tại");
            }
        }

        public static void MergedPdfFromDirectory(string pathDirectory, string fileName, out string pathFileMerge)
        {
            // Results go to an output subfolder; an existing one with files is deleted and
            // recreated, so earlier results there are lost.
            pathFileMerge = pathDirectory + "/output";

            if (!Directory.Exists(pathFileMerge))
            {
                Directory.CreateDirectory(pathFileMerge);
            }
            else if (Directory.EnumerateFiles(pathFileMerge).Any())
            {
                Directory.Delete(pathFileMerge, true);
                Directory.CreateDirectory(pathFileMerge);
            }

            // Only top-level files are listed, so the output subfolder is not merged into itself.
            string[] files = Directory.GetFiles(pathDirectory);

            string strRegex = @"_([0-9]+)[.]";
            Regex reNum = new Regex(strRegex);

            // Files are ordered numerically by the digits of the first "_<digits>." in the path,
            // so x_2.pdf precedes x_10.pdf; a path without that pattern makes int.Parse throw.
            files = files.OrderBy(f => int.Parse(reNum.Match(f).Groups[1].Value)).ToArray();

            using (FileStream stream = new FileStream(pathFileMerge + "/" + fileName, FileMode.Create))
            {
                Document pdfDoc = new Document();
                PdfCopy pdf = new PdfCopy(pdfDoc, stream);
                pdfDoc.Open();
                try
                {
                    // A failing file ends the merge and its exception reaches the caller.
                    foreach (string file in files)
                    {
                        using (var reader = new PdfReader(file))
                        {
                            pdf.AddDocument(reader);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message, " Merge Error !");
                    throw;
                }
                pdf.Close();
                pdfDoc.Close();
            }
        }

        public static void CreateZipFileFromDirectory(string pathDirectory, string pathZip)
        {
            string[] fileNames = Directory.GetFiles(pathDirectory);

            // ZipFile.Open in Create mode fails if pathZip already exists; each top-level file
            // becomes an entry named by its file name alone, and subfolders are ignored.
            using (ZipArchive archive = ZipFile.Open(pathZip, ZipArchiveMode.Create))
            {
                foreach (string fileName in fileNames)
                {
                    archive.CreateEntryFromFile(fileName, System.IO.Path.GetFileName(fileName)); //add new entry for single file
                }
            }
        }

        public static bool CheckBigFile(string pathDirectory)
        {
            string[] fileNames = Directory.GetFiles(pathDirectory);

            long totalSize = 0;
            bool checkBigFile = false;

            foreach (string fileName in fileNames)
            {
                FileInfo fi = new FileInfo(fileName);
                totalSize += fi.Length;
                // The limit is 100,000,000 bytes, about 95.4 MiB, over the folder's top-level
                // files; the loop stops as soon as the running total passes it.
                if (totalSize > 100000000)
                {
                    checkBigFile = true;
                    break;
                }
            }

            return checkBigFile;
        }

        //check url
        public static bool IsValidUri(string uriString)
        {
            Uri uriResult;
            // True only if the string is an absolute URI, its scheme is http or https, and the
            // host answers a ping within Ping.Send's default timeout; any exception, such as an
            // unresolvable host, gives false.
            bool checkValid = Uri.TryCreate(uriString, UriKind.Absolute, out uriResult);
            if (checkValid)
            {
                try
                {
                    using (Ping ping = new Ping())
                    {
                        var host = uriResult.Host;
                        var reply = ping.Send(host);
                        return (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps) && (reply.Status == IPStatus.Success);
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            return false;
        }
    }
}

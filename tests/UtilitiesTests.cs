using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using EInvoiceBatchPrint.Utils;
using Xunit;

namespace EInvoiceBatchPrint.Tests
{
    public class UtilitiesTests
    {
        private const string SelfSignedCertificate = "MIICFDCCAX2gAwIBAgIUHGhO+2Eb6uJqYQJn1tbvsuwsV24wDQYJKoZIhvcNAQELBQAwGzEZMBcGA1UEAwwQU2VsZiBTaWduZWQgVGVzdDAgFw0yNjEyMTQwMjE3MTFaGA8yMTI2MTEyMDAyMTcxMVowGzEZMBcGA1UEAwwQU2VsZiBTaWduZWQgVGVzdDCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAzZNly8mk75k8xCgq8sxi5mu7cNi10xOGCFzSQU2aygSd2MGGPSYsWoVN7Dp0d8ejpoRkY7ByHd+1kN4Hn7w2Sdk4APp4JvvO005hFYhrmmcPbH2Yg6FCdsS69u2n9xJa3XXwubgznVHeXQJJasVhBUWmU1L3nh58BqgZH3lDIeUCAwEAAaNTMFEwHQYDVR0OBBYEFHLOCXOQdcVVWTepd3XfbIxkPejQMB8GA1UdIwQYMBaAFHLOCXOQdcVVWTepd3XfbIxkPejQMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAdRG/FVhJ94HWu1Y1w8kOyhYrKKSAaIB/9e5vz2lQY7SSvAPLM0n3NtWO+JChpAwKj2NJhVIYP4CqUS8Y42+6df4adUm5I56Ai3CwGzx1n2+mnIQDD0kILNKPrRCGgCYNttRVkludCcd5pO4Ro3FVKLlz7RIucN3l+aUYfeGm/fg=";

        [Fact]
        public void VerifyCRLFailsForAnUntrustedSelfSignedCertificate()
        {
            // A self-signed certificate has no chain to a trusted root, so the check gives Fail.
            var certificate = new X509Certificate2(Convert.FromBase64String(SelfSignedCertificate));

            Assert.Equal(Utilities.CertificateStatus.Fail, Utilities.VerifyCRL(certificate));
        }

        [Fact]
        public void ByteArrayRoundTripGivesTheObjectBackAndNullForNull()
        {
            var invoices = new List<string> { "0101234567", "Hóa đơn 1" };

            Assert.Equal(invoices, Utilities.FromByteArray<List<string>>(Utilities.ToByteArray(invoices)));
            // Null goes through as null both ways instead of throwing.
            Assert.Null(Utilities.ToByteArray<List<string>>(null));
            Assert.Null(Utilities.FromByteArray<List<string>>(null));
        }

        [Fact]
        public void MergeFilesKeepsEveryPageInOrderAndEndsAtTheEndOfThePdf()
        {
            var merged = Utilities.MergeFiles(new List<byte[]> { PdfHelper.Make("one"), PdfHelper.Make("two", "three") });

            Assert.Equal(new[] { "one", "two", "three" }, PdfHelper.PageTexts(merged));
            // Ordinal, so the check is on the last bytes: nothing follows the end marker.
            Assert.EndsWith("%%EOF\n", Encoding.ASCII.GetString(merged), StringComparison.Ordinal);
        }

        [Fact]
        public void RemoveBlankPdfPagesDropsPagesWithoutText()
        {
            // The middle page has no text and is the one removed.
            var pdf = Utilities.RemoveBlankPdfPages(PdfHelper.Make("one", "", "two"));

            Assert.Equal(new[] { "one", "two" }, PdfHelper.PageTexts(pdf));
        }

        [Fact]
        public void MergedPdfFromDirectoryOrdersByTheNumberInTheName()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // As text inv_10 sorts before inv_9; by the number in the name 9 comes first.
            File.WriteAllBytes(Path.Combine(folder, "inv_10.pdf"), PdfHelper.Make("ten"));
            File.WriteAllBytes(Path.Combine(folder, "inv_9.pdf"), PdfHelper.Make("nine"));

            Utilities.MergedPdfFromDirectory(folder, "all.pdf", out string output);

            Assert.Equal(new[] { "nine", "ten" }, PdfHelper.PageTexts(File.ReadAllBytes(Path.Combine(output, "all.pdf"))));

            // A file that is not a PDF makes the whole merge throw rather than being skipped.
            File.WriteAllText(Path.Combine(folder, "inv_11.pdf"), "not a pdf");
            Assert.ThrowsAny<Exception>(() => Utilities.MergedPdfFromDirectory(folder, "all.pdf", out output));
        }

        [Fact]
        public void ZipsHoldTheNamedBytesAndTheFolderFiles()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.pdf"), "pdf a");

            var bytes = Utilities.CreateZipFile(new Dictionary<string, byte[]> { { "b.pdf", Encoding.UTF8.GetBytes("pdf b") } });
            // Written beside the folder, so the zip does not hold itself.
            Utilities.CreateZipFileFromDirectory(folder, folder + ".zip");

            using (var zip = new ZipArchive(new MemoryStream(bytes)))
            using (var reader = new StreamReader(zip.GetEntry("b.pdf").Open()))
            {
                Assert.Equal("pdf b", reader.ReadToEnd());
            }
            using (var zip = ZipFile.OpenRead(folder + ".zip"))
            using (var reader = new StreamReader(zip.GetEntry("a.pdf").Open()))
            {
                Assert.Equal("pdf a", reader.ReadToEnd());
            }
        }

        [Fact]
        public void CheckBigFileIsTrueOnlyPastTheBound()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, "a.pdf")))
            {
                // Exactly 100,000,000 bytes is not yet big; the one byte of b.pdf makes it big.
                file.SetLength(100000000);
            }
            Assert.False(Utilities.CheckBigFile(folder));

            File.WriteAllText(Path.Combine(folder, "b.pdf"), "x");
            Assert.True(Utilities.CheckBigFile(folder));
        }

        [Fact]
        public void DeflateRoundTripGivesTheBytesBack()
        {
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<Inv><No>123</No></Inv>", 50)));

            Assert.Equal(data, Utilities._Decompress(Utilities._Compress(data)));
        }

        [Fact]
        public void XmlCharsAreEscapedAndNumbersKeepFiveDecimals()
        {
            // &, >, <, % and ' are replaced; % becomes the numeric reference &#37;.
            Assert.Equal("a&amp;b&gt;c&lt;d&#37;e&apos;f", Utilities.processXmlChar("a&b>c<d%e'f"));
            // Trailing zeros are dropped and more than five decimals round: 1.234567 gives
            // 1.23457.
            Assert.Equal("12.5", Utilities.formatNumber(12.50m));
            Assert.Equal("1.23457", Utilities.formatNumber(1.234567m));
        }

        [Fact]
        public void GetConfigValueReadsAppSettingsAndGivesNullForAMissingKey()
        {
            // The value comes from the test project's appSettings; a missing key gives null, not
            // an exception.
            Assert.Equal("http://127.0.0.1:18080/v1", Utilities.GetConfigValue("VietQRApiUrl"));
            Assert.Null(Utilities.GetConfigValue("NoSuchKey"));
        }

        [Fact]
        public void IsValidUriNeedsHttpAndAHostThatAnswers()
        {
            // This needs something answering HTTP on localhost; an ftp scheme or a string that is
            // no address gives false.
            Assert.True(Utilities.IsValidUri("http://localhost/einvoice"));
            Assert.False(Utilities.IsValidUri("ftp://localhost/einvoice"));
            Assert.False(Utilities.IsValidUri("not an address"));
        }
    }
}

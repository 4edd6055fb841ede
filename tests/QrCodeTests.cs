/*
 * Checks the QR helpers: the PNG size by pixels per module, the CRC routine, and the VietQR code
 * that Generate builds from the fields of CreateDicC78.
 */
using System;
using EInvoiceBatchPrint.Utils;
using QRCoder;
using Xunit;

namespace EInvoiceBatchPrint.Tests
{
    public class QrCodeTests
    {
        private static int PngWidth(string base64)
        {
            var png = Convert.FromBase64String(base64);
            Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
            // Bytes 1 to 3 of a PNG signature read PNG, and bytes 16 to 19 hold the IHDR width as
            // a big-endian integer.
            return (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
        }

        [Fact]
        public void GetBase64GivesPngWhoseSizeFollowsPixelsPerModule()
        {
            int byDefault = PngWidth(QrCodeUtils.GetBase64("00020101021238570010A000000727", null));
            int fourPixels = PngWidth(QrCodeUtils.GetBase64("00020101021238570010A000000727", new QrCodeConfig(4, QRCodeGenerator.ECCLevel.Q)));

            // A QR image's width is its module count times the pixels per module, so this holds
            // when the default is 2.
            Assert.Equal(2 * byDefault, fourPixels);
        }

        [Fact]
        public void Crc16CcittGivesTheCheckValue()
        {
            Assert.Equal("29B1", QrCodeUtils.Crc16Ccitt("123456789"));
        }

        /// <summary>
        /// Each field is a two-digit ID, a two-digit length and the value. Field 99 has length 70,
        /// the sum of its six sub-fields 14+15+10+7+14+10. Field 62 holds sub-field 08 with the
        /// 24-character text HD 01GTKT0/001AA/22E.123.
        /// </summary>
        private const string InvoicePart =
            "9970" + "01100101234567" + "021101GTKT0/001" + "0306AA/22E" + "0403123" + "05102026-12-14" + "0606150000"
            + "6228" + "0824HD 01GTKT0/001AA/22E.123";

        private static string Generate(string accountName, string bankCode)
        {
            var dic = QrCodeUtils.CreateDicC78("01GTKT0/001", "AA/22E", "0101234567", "123", "150000", "2026-12-14",
                "0011001234567", accountName, bankCode, "SHOP1", "SELLER1");
            return VietQRGeneratorImpl.Generate(dic, null);
        }

        private static void AssertCrcHolds(string code)
        {
            Assert.Equal("6304", code.Substring(code.Length - 8, 4));
            // Tag 63 of length 4 closes the code, and its CRC covers everything before it, 6304
            // included.
            Assert.Equal(QrCodeUtils.Crc16Ccitt(code.Substring(0, code.Length - 4)), code.Substring(code.Length - 4));
        }

        [Fact]
        public void GenerateJoinsTheBankPartOfTheServiceAndTheInvoicePart()
        {
            string code = Generate("CONG TY A", "VCB");

            Assert.StartsWith("00020101021238570010A00000072701270006970436011300110012345670208QRIBFTTA"
                + "530370454061500005802VN" + InvoicePart + "6304", code);
            AssertCrcHolds(code);
        }

        [Fact]
        public void GenerateGivesOnlyTheInvoicePartWithoutAccountNameOrKnownBank()
        {
            foreach (var code in new[] { Generate(null, "VCB"), Generate("CONG TY A", "NOBANK") })
            {
                Assert.Equal(InvoicePart + "6304", code.Substring(0, code.Length - 4));
                AssertCrcHolds(code);
            }
        }
    }
}

/*
 * Renders text as a Base64 QR image with QRCoder and supplies what VietQRGeneratorImpl needs to
 * build a payment payload. It provides "$"-prefixed token keys, a dictionary of invoice and bank
 * fields keyed by them, a lookup that tolerates missing keys, and a CRC-16/CCITT checksum.
 * CreateDicC78 builds the map that Generate reads through GetDicValue, and Crc16Ccitt ends the
 * payload built there.
 */
using QRCoder;
using System.Collections.Generic;
using System.Text;

namespace EInvoiceBatchPrint.Utils
{
    public class QrCodeConfig
    {
        /// <summary>
        /// Pixels per QR module passed to GetGraphic; the defaults are 2 pixels with error
        /// correction level Q.
        /// </summary>
        public int PixelPerMode { get; set; } = 2;
        public QRCodeGenerator.ECCLevel ECC { get; set; } = QRCodeGenerator.ECCLevel.Q;

        public QrCodeConfig()
        {
        }

        public QrCodeConfig(int pixelPerMode, QRCodeGenerator.ECCLevel ecc)
        {
            PixelPerMode = pixelPerMode;
            ECC = ecc;
        }
    }

    public class QrCodeUtils
    {
        /// <summary>
        /// Token strings used as dictionary keys by CreateDicC78 and read back through GetDicValue;
        /// not every token is placed in that dictionary.
        /// </summary>
        public static string PORTALLINK = "$PORTALLINK";
        public static string COMNAME = "$COMNAME";
        public static string FKEY = "$FKEY";
        public static string PATTERN = "$PATTERN";
        public static string SERIAL = "$SERIAL";
        public static string COM_TAXCODE = "$COMTAXCODE";
        public static string CUS_TAXCODE = "$CUSTAXCODE";
        public static string NO = "$NO";
        public static string AMOUNT = "$AMOUNT";
        public static string VAT_AMOUNT = "$VATAMOUNT";
        public static string ARISING_DATE = "$ARISINGDATE";
        public static string COM_ID = "$COMID";
        public static string ACCOUNT_NO = "$ACCOUNT_NO";
        public static string ACCOUNT_NAME = "$ACCOUNT_NAME";
        public static string BANK_CODE = "$BANK_CODE";

        public static string GUID = "$GUID";

        public static string SHOP_CODE = "$SHOPCODE";
        public static string SELLER_CODE = "$SELLERCODE";

        public static string GetBase64(string text, QrCodeConfig config = null)
        {
            // A null config falls back to 2 pixels per module and ECC level Q.
            config = config ?? new QrCodeConfig();
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            var qrCodeData = qrGenerator.CreateQrCode(text, config.ECC);
            var qrCode = new Base64QRCode(qrCodeData);
            string qrCodeAsBase64 = qrCode.GetGraphic(config.PixelPerMode);
            return qrCodeAsBase64;
        }

        public static Dictionary<string, string> CreateDicC78(
            string pattern,
            string serial,
            string comTaxCode,
            string invNo,
            string amount,
            string arisingDate,
            string accountNo,
            string accountName,
            string bankCode,
            string shopCode,
            string sellerCode
        )
        {
            // Eleven entries, each keyed by a token constant; any argument may be null and is
            // stored as is, which GetDicValue cannot tell apart from a missing key.
            return new Dictionary<string, string>
            {
                {PATTERN, pattern },
                {SERIAL, serial },
                {COM_TAXCODE, comTaxCode },
                {NO, invNo },
                {AMOUNT, amount },
                {ARISING_DATE, arisingDate},
                {ACCOUNT_NO, accountNo},
                {ACCOUNT_NAME, accountName},
                {BANK_CODE, bankCode},
                {SHOP_CODE, shopCode},
                {SELLER_CODE, sellerCode},
            };
        }

        public static string GetDicValue(IDictionary<string, string> _params, string key)
        {
            // A missing key yields null instead of the KeyNotFoundException the indexer would
            // throw.
            if (!_params.ContainsKey(key))
            {
                return null;
            }
            return _params[key];
        }

        public static string Crc16Ccitt(string s)
        {
            // Encoding.ASCII turns each non-ASCII character into '?', so such text is checksummed
            // as question marks.
            var bytes = Encoding.ASCII.GetBytes(s);

            // The 256-entry table is rebuilt on every call: entry i is the CRC of the single byte
            // i, run through polynomial 0x1021 most significant bit first.
            ushort[] crcTable = new ushort[256];
            ushort value;
            ushort temp;

            for (ushort i = 0; i < crcTable.Length; i++)
            {
                value = 0;
                temp = (ushort)(i << 8);
                for (byte j = 0; j < 8; j++)
                {
                    if (((value ^ temp) & 0x8000) != 0)
                    {
                        value = (ushort)((value << 1) ^ 0x1021);
                    }
                    else
                    {
                        value <<= 1;
                    }
                    temp <<= 1;
                }
                crcTable[i] = value;
            }

            // The register starts at 0xFFFF; each byte indexes the table with the register's high
            // byte XOR the input byte, and that entry is XORed into the register shifted left 8,
            // so "123456789" yields "29B1".
            ushort crc = 0xffff;

            for (int i = 0; i < bytes.Length; i++)
            {
                crc = (ushort)((crc << 8) ^ crcTable[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc.ToString("X4");
        }
    }
}

/*
 * Builds a VietQR payment payload for an invoice from the field dictionary made by
 * QrCodeUtils.CreateDicC78. Generate finds the bank's BIN by downloading the bank list, and when
 * account name, number and BIN are all present it asks the generate endpoint for a base payment
 * code. It then appends blocks for invoice details (id 99) and an invoice reference (id 62), and
 * GenPaymentCode seals the result with a CRC-16. Each field passes through StandardizedInput, and
 * GenSubCode builds every block as a two-digit id, a two-digit length and the value.
 */
using log4net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EInvoiceBatchPrint.Utils
{
    public class VietQRGeneratorImpl
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(VietQRGeneratorImpl));
        /// <summary>
        /// Sent as the x-client-id and x-api-key headers on the generate request.
        /// </summary>
        private const string VIETQR_CLIENT_ID = "YOUR_VIETQR_CLIENT_ID";
        private const string VIETQR_API_KEY = "YOUR_VIETQR_API_KEY";
        /// <summary>
        /// Base address of the VietQR service: the VietQRApiUrl appSetting, else the public service.
        /// </summary>
        private static string VietQRBaseUrl()
        {
            // GetConfigValue throws when the lookup itself fails, so the fallback applies only
            // when the setting comes back null.
            return Utilities.GetConfigValue("VietQRApiUrl") ?? "https://api.vietqr.io/v1";
        }

        private const string BANKINFO_CACHE_KEY = "BANKINFO_CACHE";
        private const int BANKINFO_CACHE_EXPRIED_TIME = 60 * 60 * 12;

        /// <summary>
        /// Any failure, including network errors, is logged and yields an empty string instead of an
        /// exception.
        /// </summary>
        public static string Generate(Dictionary<string, string> _params, string extra)
        {
            try
            {
                string accountNo = QrCodeUtils.GetDicValue(_params, QrCodeUtils.ACCOUNT_NO);
                string accountName = QrCodeUtils.GetDicValue(_params, QrCodeUtils.ACCOUNT_NAME);
                // Resolves the BIN through a bank-list request on every call, even when account
                // details are missing; a failure there ends Generate with an empty string.
                string acqId = GetBankAccountCode(QrCodeUtils.GetDicValue(_params, QrCodeUtils.BANK_CODE));
                string amount = QrCodeUtils.GetDicValue(_params, QrCodeUtils.AMOUNT);

                string defaultPaymentCode = "";

                if (!string.IsNullOrWhiteSpace(accountName) &&
                    !string.IsNullOrWhiteSpace(accountNo) &&
                    !string.IsNullOrWhiteSpace(acqId))
                {
                    // Left empty when name, number or BIN is blank; GenPaymentCode then builds
                    // from the invoice blocks alone.
                    defaultPaymentCode = GetDefaultPaymentCode(accountNo, accountName, acqId, amount);
                }                

                string ivInfoCode = GenInvoiceInfoCode(
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.COM_TAXCODE)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.PATTERN)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.SERIAL)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.NO)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.ARISING_DATE)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.AMOUNT))
                );

                string extraInfoCode = GenExtraInfo(
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.NO)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.SHOP_CODE)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.SELLER_CODE)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.PATTERN)),
                    StandardizedInput(QrCodeUtils.GetDicValue(_params, QrCodeUtils.SERIAL))
                );

                string paymentCode = GenPaymentCode(defaultPaymentCode, ivInfoCode, extraInfoCode);

                return paymentCode;
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
                return string.Empty;
            }
        }

        public static string GetDefaultPaymentCode(string accountNo, string accountName, string acqId, string amount)
        {
            // These ServicePointManager settings apply to the whole process and limit it to TLS
            // 1.2.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            string defaultPaymentCode = "";


            RestClient client = new RestClient(VietQRBaseUrl() + "/generate");
            client.Timeout = 30000;
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("x-client-id", VIETQR_CLIENT_ID);
            request.AddHeader("x-api-key", VIETQR_API_KEY);
            request.AddHeader("Content-Type", "application/json");

            // The amount is sent as the raw dictionary string and is not run through
            // StandardizedInput.
            var body = new
            {
                accountNo = accountNo,
                accountName = accountName,
                acqId = acqId,
                amount = amount,
                format = "text"
            };

            var jsonBody = JsonConvert.SerializeObject(body);

            request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

            // A non-200 status throws, which Generate turns into an empty string; a 200 with a
            // code other than "00" only logs Desc and returns "", so Generate carries on without a
            // base code.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                VietQRResponse vietQRResponse = JsonConvert.DeserializeObject<VietQRResponse>(response.Content);

                if (vietQRResponse.Code == "00")
                {
                    defaultPaymentCode = vietQRResponse.Data.QrCode;
                }else 
                {
                    _log.Error(vietQRResponse.Desc);
                }
            }
            else
            {
                throw new Exception("Can't connect to VietQR");
            }

            return defaultPaymentCode;
        }

        public static string GenPaymentCode(string src, params string[] addInfo)
        {
            string paymentCode = "";
            // A base code shorter than 8 characters is ignored. A longer one loses its last eight
            // characters, the length of the "6304" plus four hex digits appended below, so the
            // checksum is recomputed over the extended text.
            if (!string.IsNullOrWhiteSpace(src) && src.Length >= 8)
            {
                paymentCode = src.Substring(0, src.Length - 8);
            }
            foreach (var s in addInfo)
            {
                paymentCode += s;
            }
            // "6304" follows the GenSubCode layout, id 63 with length 04, ahead of the four-digit
            // checksum; the CRC covers everything up to and including these four characters.
            paymentCode += "6304";
            paymentCode += QrCodeUtils.Crc16Ccitt(paymentCode);

            return paymentCode;
        }

        private static string GenInvoiceInfoCode(string taxcode, string pattern, string serial, string invNo, string arisingDate, string amount)
        {
            string innerCode = "";

            // GenSubCode skips blank fields, so which ids appear depends on the input; the joined
            // inner blocks become the value of id 99.
            innerCode += GenSubCode("01", taxcode);
            innerCode += GenSubCode("02", pattern);
            innerCode += GenSubCode("03", serial);
            innerCode += GenSubCode("04", invNo);
            innerCode += GenSubCode("05", arisingDate);
            innerCode += GenSubCode("06", amount);


            return GenSubCode("99", innerCode);
        }

        private static string GenExtraInfo(string invNo, string shopCode, string sellerCode, string pattern, string serial)
        {
            string innerCode = "";

            // Only id 08 is written, holding "HD " + pattern + serial + "." + number; pattern 1,
            // serial AA and number 15 give 0809HD 1AA.15, wrapped as 6213 plus that block. With
            // all three blank, "HD ." is still written.
            innerCode += GenSubCode("08", "HD " + pattern + serial + "." + invNo);

            return GenSubCode("62", innerCode);
        }

        public static List<BankInfo> GetBankInfo()
        {
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            List<BankInfo> bankInfos = new List<BankInfo>();

            RestClient client = new RestClient(VietQRBaseUrl() + "/banks");
            client.Timeout = 30000;
            RestRequest request = new RestRequest(Method.GET);

            IRestResponse response = client.Execute(request);

            // Unlike GetDefaultPaymentCode, a code other than "00" here throws with the service's
            // Desc.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                VietQRBankInfoResponse vietQRResponse = JsonConvert.DeserializeObject<VietQRBankInfoResponse>(response.Content);

                if (vietQRResponse.Code == "00")
                {
                    bankInfos = vietQRResponse.Data.ToList();
                }
                else
                {
                    throw new Exception(vietQRResponse.Desc);
                }
            }
            else
            {
                throw new Exception("Can't connect to VietQR");
            }

            return bankInfos;
        }

        private static string GetBankAccountCode(string bankCode)
        {
            // The whole list is fetched on each call; codes compare case-sensitively, and a code
            // with no match gives a null BIN.
            return GetBankInfo()?.FirstOrDefault(m => m.Code == bankCode)?.Bin;
        }

        private static string StandardizedInput(string input, int maxLength = 25, bool isAns = true)
        {
            // Truncation to maxLength happens before filtering, so the result can be shorter; with
            // isAns only printable ASCII from space to tilde is kept, so "Cửa hàng" becomes "Ca
            // hng". Null or blank input is returned as is.
            if (!string.IsNullOrWhiteSpace(input))
            {
                if (input.Length > maxLength)
                {
                    input = input.Substring(0, maxLength);
                }
                if (isAns)
                {
                    input = Regex.Replace(input, "[^ !\"#$%&'()*+,-.\\/0-9:;<=>?@A-Z[\\]^_`a-z{|}~]", "");
                }
            }
            return input;
        }

        public static string GenSubCode(string subId, string value)
        {
            string subCode = string.Empty;
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Two-digit id, then the value length padded to at least two digits, then the
                // value: GenSubCode("04", "123") gives "0403123", and a blank value gives an empty
                // string.
                subCode += subId;
                subCode += value.Length.ToString("D2");
                subCode += value;
            }
            return subCode;
        }

    }
}

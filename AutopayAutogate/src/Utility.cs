/*
 * Provides static helpers used by Program. Card data is encrypted with an embedded certificate
 * whose password comes from app settings. Text is hashed with SHA-512 into hex. Short random digit
 * or letter strings are drawn from a cryptographic random generator.
 */
using System;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using Valdeza.CryptoUtil;
using System.Security.Cryptography;
using System.Text;

namespace AutopayAutogate
{
    class Utility
    {
        public static string[] SecureDataGenerator(string PAN, string ExpiryDate, string PIN)
        {
            byte[] certificateData = Resource1.secure;
            // AppSettings returns null when the key is absent.
            string password = ConfigurationManager.AppSettings["CertificatePassword"];
            // The constructor needs the matching password; a wrong password makes it throw.
            X509Certificate2 certificate = new X509Certificate2(certificateData, password, X509KeyStorageFlags.Exportable);
            SecureUtil util = new SecureUtil();
            // The encryption call takes PIN first, then PAN and expiry. Its two results are copied
            // unchanged into a two-element array.
            Tuple<String, String> encrypted_data = util.GetSecureAndPindata(PIN, PAN, ExpiryDate, certificate);
            string[] PAN_PIN = new string[2];
            string result1 = encrypted_data.Item1;
            string result2 = encrypted_data.Item2;

            PAN_PIN[0] = result1;
            PAN_PIN[1] = result2;
            return PAN_PIN;
        }

        public static string hashSHA512(string unhashedValue)
        {
            SHA512 sha = new SHA512Managed();
            // ASCII encoding turns non-ASCII characters into '?' before hashing. The 64-byte
            // digest becomes 128 lowercase hex characters.
            byte[] hashedByte = sha.ComputeHash(System.Text.Encoding.ASCII.GetBytes(unhashedValue));
            StringBuilder hashStringBuilder = new StringBuilder();
            foreach (byte b in hashedByte)
            {
                hashStringBuilder.AppendFormat("{0:x2}", b);
            }
            return hashStringBuilder.ToString();
        }

        public static string RandomKeyGenerator()
        {
            int size = 10;
            string digits = "123456";
            char[] chars = digits.ToCharArray();
            byte[] data = new byte[size];
            RNGCryptoServiceProvider crypto = new RNGCryptoServiceProvider();
            // Non-zero bytes are 1..255. Each is reduced modulo 6 to pick a digit, for example
            // byte 7 gives 7 % 6 = 1, which selects '2'. The result is always 10 characters from
            // "1" to "6".
            crypto.GetNonZeroBytes(data);
            StringBuilder result = new StringBuilder(size);
            foreach (byte randomByte in data)
            {
                result.Append(chars[randomByte % chars.Length]);
            }
            return result.ToString();
        }

        public static string RandomFilenameGenerator()
        {
            int size = 5;
            string letters = "ABCDEFGHIJKLMNOPQRSTVWYXZ";
            char[] chars = letters.ToCharArray();
            byte[] data = new byte[size];
            RNGCryptoServiceProvider crypto = new RNGCryptoServiceProvider();
            // Each of the 5 bytes picks one of the 25 letters by modulo, for example byte 30 gives
            // 30 % 25 = 5, which selects 'F'.
            crypto.GetNonZeroBytes(data);
            StringBuilder result = new StringBuilder(size);
            foreach (byte randomByte in data)
            {
                result.Append(chars[randomByte % chars.Length]);
            }
            return result.ToString();
        }

        public static string MacKeyGenerator(string terminalId, string totalBeneficiaryCodes, double totalAmount, string totalBeneficiaryAccounts)
        {
            // The long amount arrives as a double and is concatenated with its default text form,
            // so 50000 becomes "50000". The input string is terminal id + codes + amount +
            // accounts.
            var macKeys = terminalId + totalBeneficiaryCodes + totalAmount + totalBeneficiaryAccounts;
            byte[] macKeysBytes = System.Text.Encoding.ASCII.GetBytes(macKeys);
            SHA512 sha = new SHA512Managed();
            byte[] hashedByte = sha.ComputeHash(macKeysBytes);
            StringBuilder hashStringBuilder = new StringBuilder(hashedByte.Length);
            for (int i = 0; i < hashedByte.Length; i++)
            {
                // "X2" gives uppercase hex, unlike the lowercase output of hashSHA512. The result
                // is still 128 characters.
                hashStringBuilder.Append(hashedByte[i].ToString("X2"));
            }
            return hashStringBuilder.ToString();
        }
    }
}

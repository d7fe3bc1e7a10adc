/*
 * Tests the payment utility library: running the program's entry point to produce one CSV
 * instruction file, decrypting generated secure data to check its byte layout, and checking
 * hashing, random generators, CSV quoting and hex conversion. Decrypt supports the secure-data
 * test by loading the private key from the embedded certificate with the password from app
 * settings.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Valdeza.CryptoUtil;
using Xunit;

namespace AutopayAutogate.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void RunWritesOnePaymentInstructionFile()
        {
            // The program writes its file into the current directory, so the test runs it inside a
            // fresh empty folder where it is the only file.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                typeof(Utility).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // Restored in finally so a failing run does not leave later tests in the temporary
                // folder.
                Environment.CurrentDirectory = before;
            }

            string file = Assert.Single(Directory.GetFiles(folder));
            Assert.Matches("^[A-Z]{5}\\.csv$", Path.GetFileName(file));
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(4, lines.Length);
            Assert.Matches("^SOLRENEX\\|[0-9]{10}\\|55230,SOLRENEX Test Payment[0-9]{10},True,3SOLRENEX0001$", lines[0]);
            string[] mandatory = lines[1].Split(',');
            Assert.Equal(6, mandatory.Length);
            Assert.Equal(new[] { "0005276807", "20", "058" }, new[] { mandatory[1], mandatory[2], mandatory[3] });
            // The MAC column must equal the MAC recomputed from the same transaction reference,
            // account, amount and bank values that the row carries.
            Assert.Equal(Utility.MacKeyGenerator("3SOLRENEX0001", "12345232", 50000, "0156426274"), mandatory[5]);
            Assert.EndsWith(",50000,payment for test,12345232,user@mail.example,058,0156426274,10,true,NGN,John Doe", lines[2]);
            // The file ends with an empty fourth line.
            Assert.Equal("", lines[3]);
        }

        [Fact]
        public void SecureDataHoldsTheKeyTwiceAndThePan()
        {
            string[] first = Utility.SecureDataGenerator("6280511000000095", "1226", "0000");
            string[] second = Utility.SecureDataGenerator("6280511000000095", "1226", "0000");

            Assert.Matches("^[0-9a-f]+$", first[0]);
            Assert.NotEmpty(first[1]);
            byte[] block = Decrypt(first[0]);
            // Bytes 3 to 18 and 19 to 34 match, so the 16-byte key appears twice in the block.
            Assert.Equal(Hex.ToHexString(block, 3, 16), Hex.ToHexString(block, 19, 16));
            // The 8 bytes at offset 35 read as a 4 followed by the first fifteen digits of the
            // PAN.
            Assert.Equal("4628051100000009", Hex.ToHexString(block, 35, 8));
            // A second call yields a different key.
            Assert.NotEqual(Hex.ToHexString(block, 3, 16), Hex.ToHexString(Decrypt(second[0]), 3, 16));
        }

        private static byte[] Decrypt(string secureData)
        {
            var certificate = new X509Certificate2(Resource1.secure, ConfigurationManager.AppSettings["CertificatePassword"], X509KeyStorageFlags.Exportable);
            var engine = new RsaEngine();
            engine.Init(false, DotNetUtilities.GetRsaKeyPair((System.Security.Cryptography.RSA)certificate.PrivateKey).Private);
            // Raw RSA with no padding, so the input length in bytes is half the hex length.
            byte[] output = engine.ProcessBlock(Hex.Decode(secureData), 0, secureData.Length / 2);
            byte[] block = new byte[64];
            // The decrypted bytes are right-aligned in 64 bytes, so any leading zero bytes the
            // engine drops do not shift the fixed offsets the test reads.
            Array.Copy(output, 0, block, 64 - output.Length, output.Length);
            return block;
        }

        [Fact]
        public void HashesAreSha512InHex()
        {
            Assert.Equal("ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f", Utility.hashSHA512("abc"));
            // The four arguments are joined as "T1C250A9", hashed, and upper-cased.
            Assert.Equal(Utility.hashSHA512("T1C250A9").ToUpperInvariant(), Utility.MacKeyGenerator("T1", "C2", 50, "A9"));
        }

        [Fact]
        public void RandomReferencesAndFileNamesUseTheirCharacterSets()
        {
            Assert.Matches("^[1-6]{10}$", Utility.RandomKeyGenerator());
            Assert.Matches("^[A-Z]{5}$", Utility.RandomFilenameGenerator());
        }

        [Fact]
        public void WriteRowQuotesCommasAndQuotes()
        {
            var stream = new MemoryStream();
            var row = new CsvRow { "a\"b,c", "plain" };
            using (var writer = new CsvFileWriter(stream))
            {
                writer.WriteRow(row);
                // An empty row still writes a line break, which gives the two newlines expected
                // below.
                writer.WriteRow(new CsvRow());
            }

            // The embedded quote is doubled and the field is wrapped in quotes because it holds a
            // comma or quote, while "plain" stays bare.
            Assert.Equal("\"a\"\"b,c\",plain", row.LineText);
            Assert.Equal(row.LineText + Environment.NewLine + Environment.NewLine, System.Text.Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Fact]
        public void HexTextHandlesValuesNullAndEmpty()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF }, "0aFF".ToHexBytes());
            // Null input gives null and empty input gives empty, in both directions.
            Assert.Null(((string)null).ToHexBytes());
            Assert.Empty("".ToHexBytes());
            Assert.Null(((byte[])null).ToHexString());
            Assert.Equal("", new byte[0].ToHexString());
        }
    }
}

/*
 * Builds one payment file. Card number, expiry and PIN are encrypted through Utility, metadata and
 * a SHA-512 MAC over the beneficiary totals are assembled, and the results are written as CSV rows
 * by CsvFileWriter to a randomly named file in the working directory. Rows go out in a fixed
 * order: metadata, mandatory fields, beneficiary values, then the totals row.
 */
using System;
using System.Collections.Generic;

using Valdeza.CryptoUtil;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AutopayAutogate
{
    class Program
    {
        static void Main(string[] args)
        {
            string PIN = "0000"; 
            string PAN = "6280511000000095";
            string ExpirationDate = "1226";
            string terminalid = "3SOLRENEX0001";
            string[] PAN_PIN;
           
            // Index 0 holds the encrypted PAN data and index 1 the PIN data, matching Item1 and
            // Item2 of the tuple returned inside SecureDataGenerator.
            PAN_PIN = Utility.SecureDataGenerator(PAN, ExpirationDate, PIN);
                        
            // TotalSeconds is 15*3600 + 20*60 + 30 = 55230, so the last metadata key segment is
            // "55230".
            TimeSpan ts = new TimeSpan(15, 20, 30);

            //PaymentMetadataKeys = SourceId|TransRef|Timestamp
            string PaymentMetadataKeys = "SOLRENEX" + "|" + Utility.RandomKeyGenerator() + "|" + Convert.ToString(ts.TotalSeconds);
            //PaymentMetadataValues = PaymentDescription:AllowPartial:terminalid
            string PaymentMetadataValues = "SOLRENEX Test Payment" + Utility.RandomKeyGenerator();
            bool AllowPartial = true;

            List<string> PaymentMetadata = new List<string>();

            PaymentMetadata.Add(PaymentMetadataKeys);
            PaymentMetadata.Add(PaymentMetadataValues);
            // bool.ToString yields "True", which is the text written to the header row.
            PaymentMetadata.Add(AllowPartial.ToString());
            PaymentMetadata.Add(terminalid);

            string SecurePAN = PAN_PIN[0];
            string NIBSSChannelId = "0005276807";
            string MessageTypeIndicator = "20";
            string TransactionType = "058";
            string SecurePIN = PAN_PIN[1];

            string totalBeneficiaryCodes = "";
            long totalBeneficiaryAmounts = 0;
            string totalBeneficiaryAccounts = "";
            string[,] BeneficiaryInfo = { 
                                                        { Utility.RandomKeyGenerator(), "50000", "payment for test", "12345232", "user@mail.example", "058","0156426274", "10", "true", "NGN", "John Doe"}
                                             };
             
            // The break lets the outer body run once, so the inner loop visits each beneficiary
            // row exactly once. It sums column 1 (amount) and concatenates column 3 (code) and
            // column 6 (account). With the single row here this gives 50000, "12345232" and
            // "0156426274".
            for (int j = 0; j < BeneficiaryInfo.GetLength(1); j++)
            {
                for (int k = 0; k < BeneficiaryInfo.GetLength(0); k++)
                {
                    
                    // Convert.ToInt64 throws if an amount cell is not an integer string.
                    totalBeneficiaryAmounts = totalBeneficiaryAmounts + Convert.ToInt64(BeneficiaryInfo.GetValue(k, 1));

                    totalBeneficiaryCodes = totalBeneficiaryCodes + BeneficiaryInfo.GetValue(k, 3);

                    totalBeneficiaryAccounts = totalBeneficiaryAccounts + BeneficiaryInfo.GetValue(k, 6);
                   
                }
                break;
            }
            
            int countOfBeneficiaries = BeneficiaryInfo.GetLength(0);

            //NoOfElements = NoOfBeneficiaries + 2
            int NoOfElements = countOfBeneficiaries + 2;         
            

            //MacKey = hash(terminalId + totalBeneficiaryCodes + totalAmountInKobo + _totalAccounts)
            string MacKey = Utility.MacKeyGenerator(terminalid, totalBeneficiaryCodes, totalBeneficiaryAmounts, totalBeneficiaryAccounts);
            
            // The MAC computed above depends on the totals from the loop, so any change to
            // beneficiary columns 1, 3 or 6 changes this field. The field order below is the order
            // written to the second row.
            List<string> MandatoryFields = new List<string>();

            MandatoryFields.Add(SecurePAN);
            MandatoryFields.Add(NIBSSChannelId);
            MandatoryFields.Add(MessageTypeIndicator);
            MandatoryFields.Add(TransactionType);
            MandatoryFields.Add(SecurePIN);
            MandatoryFields.Add(MacKey);
           

            //FilenName
            string FileName = Utility.RandomFilenameGenerator() + ".csv";

            // The string constructor creates or overwrites the file. Disposing the writer at the
            // end of the block flushes and closes it.
            using (CsvFileWriter writer = new CsvFileWriter(FileName))
            {
                CsvRow header = new CsvRow();
                for(int i=0;i<PaymentMetadata.Count;i++)
                {
                    header.Add(String.Format("{0}" , PaymentMetadata[i]));
                }
                writer.WriteRow(header);

                CsvRow mandatory = new CsvRow();

                for (int j = 0; j < MandatoryFields.Count; j++)
                {
                    mandatory.Add(String.Format("{0}", MandatoryFields[j]));
                }
                writer.WriteRow(mandatory);

                CsvRow beneficiaryRow = new CsvRow();
                CsvRow totalRow = new CsvRow();

                // Values are added row by row and column by column into one CsvRow, so every
                // beneficiary's 11 values end up on the same CSV line. WriteRow quotes any value
                // containing a comma or double quote.
                for (int i = 0; i < BeneficiaryInfo.GetLength(0); i++ )
                {
                    for (int j = 0; j < BeneficiaryInfo.GetLength(1); j++)
                    {
                        beneficiaryRow.Add(String.Format("{0}", BeneficiaryInfo.GetValue(i, j)));
                    }
                }
                writer.WriteRow(beneficiaryRow);
                writer.WriteRow(totalRow);
            }
        }

       
    }
}

// Stand-in for the library's hidden string table, which is not in the source and is not decoded.
// Every id answers the placeholder "00", so the values that come from it (PIN/expiry separator and
// defaults, PAN padding, secure block header, versions and footer, the hex format of ToHexString)
// are placeholders, not the real ones.
namespace Valdeza.CryptoUtil
{
    internal static class CallerVerifier
    {
        public static string y(int id)
        {
            return "00";
        }
    }
}

/*
 * Checks the shared helpers: MD5 of a GUID as 32 upper-case hex digits that depend only on its
 * value, formatting that ignores the current culture, exception details, same-day comparison, and
 * encrypting with a pass phrase that only the same phrase reverses.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using SYRIVO.Helper.Common;
using Xunit;

namespace SYRIVO.Tests.Helper
{
    public class CommonUtilityTests
    {
        [Fact]
        public void CommonHelpers_HashFormatDescribeAndCompare()
        {
            var guid = Guid.NewGuid();
            var hash = CommonUtility.GetMD5Hash(guid);
            Assert.Matches("^[0-9A-F]{32}$", hash);
            // A GUID parsed back from its string is a different instance with the same value; the
            // equal hash shows that the hash depends on the value, and that the extension and
            // static forms agree.
            Assert.Equal(hash, new Guid(guid.ToString()).GetMD5Hash());
            Assert.NotEqual(hash, Guid.NewGuid().GetMD5Hash());

            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the current culture would print 1,5; the expected "1.5" shows that
            // FormatString does not use the thread culture. The finally block restores the culture
            // for other tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Equal("1.5 kB", "{0:0.0} {1}".FormatString(1.5, "kB")); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            Assert.Contains("Message = kaputt", new InvalidOperationException("kaputt").GetExceptionDetails());
            // Five past midnight and 23:00 on the same date count as the same day; the same day
            // number in another month does not.
            Assert.True(new DateTime(2020, 1, 2, 0, 5, 0).IsSameDay(new DateTime(2020, 1, 2, 23, 0, 0)));
            Assert.False(new DateTime(2020, 1, 2).IsSameDay(new DateTime(2020, 2, 2)));
        }

        [Fact]
        public void EncryptString_RoundTripsOnlyWithTheSamePassPhrase()
        {
            const string text = "Zugangsdaten für den Update-Server";
            var cipher = CommonUtility.EncryptString(CommonUtility.ToSecureString(text), "Kennwort");
            Assert.DoesNotContain("Zugang", cipher);
            Assert.Equal(text, CommonUtility.ToInsecureString(CommonUtility.DecryptString(cipher, "Kennwort")));
            string wrong;
            // A wrong pass phrase may throw or may return other text; both outcomes are accepted,
            // and an exception counts as null.
            try { wrong = CommonUtility.ToInsecureString(CommonUtility.DecryptString(cipher, "Falsch")); }
            catch (CryptographicException) { wrong = null; }
            Assert.NotEqual(text, wrong);
        }
    }
}

/*
 * Checks the cipher, hash and time helpers against fixed values: a DES round trip with a known
 * Base64 ciphertext, MD5 of a string and of a temp file, and Timestamp conversions that work in
 * UTC+8 wall time. The last test changes the process-wide TZ variable and the cached zone data. It
 * restores both in finally so that later tests see the original zone.
 */
extern alias zsf;
using System;
using System.IO;
using ExportAccountEDZ;
using zsf::ExportAccountZSF;
using zsf::FaPiaoService.PellaTix.CommonBase.Crypto;
using Xunit;

namespace Converters.Tests
{
    public class HelperTests
    {
        [Fact]
        public void DESHelper_gives_the_known_ciphertext_and_decrypts_it_back()
        {
            // DES-CBC, PKCS7, key "12345678", iv "87654321" over "hello" (as openssl gives it).
            Assert.Equal("9GxQvERTbMU=", DESHelper.EncryptWithBase64("hello", "12345678", "87654321"));
            // The second pair names GB2312 as the encoding, so the Chinese text survives the round
            // trip only when both calls use that same encoding.
            string c = DESHelper.EncryptWithBase64("账套 data", "abcdefgh", "hgfedcba", "GB2312");
            Assert.Equal("账套 data", DESHelper.DecryptWithBase64(c, "abcdefgh", "hgfedcba", "GB2312"));
        }

        [Fact]
        public void MD5Helper_hashes_a_string_and_a_file()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Helper.ComputeUTF8HashHex("abc"));
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            // The temp file is deleted in finally, so a failed assertion does not leave it behind.
            try { Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Helper.ComputeFileHashHex(path)); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Timestamp_reads_milliseconds_and_seconds_and_goes_both_ways()
        {
            DateTime utc = new DateTime(2023, 11, 14, 22, 13, 20);
            // The same instant passed as milliseconds and as seconds gives the same result, so the
            // helper tells the units apart by size. By default it adds eight hours to UTC, and
            // false returns plain UTC.
            Assert.Equal(utc.AddHours(8), Timestamp.GetDateTimeByTimestamp(1700000000000));
            Assert.Equal(utc.AddHours(8), Timestamp.GetDateTimeByTimestamp(1700000000));
            Assert.Equal(utc, Timestamp.GetDateTimeByTimestamp(1700000000, false));

            // unixNow is local wall time counted from the epoch. Each bound below allows five
            // seconds and is one-sided because the earlier reading is taken first in each
            // expression.
            long unixNow = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds;
            Assert.InRange(Timestamp.GetTimestamp(false) - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -5000, 0);
            // GetTimestamp() with no argument equals local wall milliseconds less eight hours, so
            // on a UTC+8 machine it is the Unix time.
            Assert.InRange(unixNow - 8 * 3600000L - Timestamp.GetTimestamp(), -5000, 0);
            Assert.InRange(PublicVar.currentTimeMillis() - (unixNow - 8 * 3600000L), 0, 5000);
            Assert.InRange((DateTime.Now - Timestamp.GetDateTimeByTimestamp(Timestamp.GetTimestamp())).TotalSeconds, -1, 5);
        }

        [Fact]
        public void Timestamp_outside_UTC_plus_8_gives_unix_time_whatever_the_local_zone()
        {
            string tz = Environment.GetEnvironmentVariable("TZ");
            // Clearing the cached data makes the next call re-read the local zone, on platforms
            // where the runtime takes it from TZ.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try { Assert.InRange(Timestamp.GetTimestamp(false) - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -5000, 0); }
            finally { Environment.SetEnvironmentVariable("TZ", tz); TimeZoneInfo.ClearCachedData(); }
        }
    }
}

/*
 * Round-trip tests for the encryption helpers: a file encrypted to a JSON envelope must decrypt to
 * identical bytes, and a string encrypted in memory must decrypt from a file to the same text.
 */
using System.IO;
using System.Text;
using LicenseManagerForRvt.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LicenseManagerForRvt.Tests
{
    public class EncryptHelperTests
    {
        [Fact]
        public void FileEncryptedToEnvelopeDecryptsToSameBytes()
        {
            string input = Path.GetTempFileName(), envelope = Path.GetTempFileName(), output = Path.GetTempFileName();
            byte[] plaintext = Encoding.UTF8.GetBytes("plain file text");
            File.WriteAllBytes(input, plaintext);

            EncryptHelper.EncryptFileToFile(input, envelope);
            EncryptHelper.DecryptFile(envelope, output);

            // The envelope must parse as JSON with salt, iv and ciphertext fields, and must not
            // hold the plaintext.
            string json = File.ReadAllText(envelope);
            var obj = JObject.Parse(json);
            Assert.NotNull(obj["salt"]);
            Assert.NotNull(obj["iv"]);
            Assert.NotNull(obj["ciphertext"]);
            Assert.DoesNotContain("plain file text", json);
            Assert.Equal(plaintext, File.ReadAllBytes(output));
        }

        [Fact]
        public void StringEncryptedToEnvelopeDecryptsFromFileToSameText()
        {
            string envelope = Path.GetTempFileName();
            string json = EncryptHelper.EncryptString("secret text");
            // Saving the returned JSON to a file shows that EncryptString writes the envelope form
            // that DecryptFileToString reads.
            File.WriteAllText(envelope, json);

            Assert.DoesNotContain("secret text", json);
            Assert.Equal("secret text", EncryptHelper.DecryptFileToString(envelope));
        }
    }
}

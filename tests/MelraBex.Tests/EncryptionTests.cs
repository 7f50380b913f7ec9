using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // encryption round trips
    public class EncryptionTests
    {
        [Fact]
        public void RijndaelRoundTripNeedsTheSameKey()
        {
            string cipher = new RijndaelEncryption("readerkey").Encrypt("借书证 00123");
            Assert.NotEqual("借书证 00123", cipher);
            Assert.Equal("借书证 00123", new RijndaelEncryption("readerkey").Decrypt(cipher));
            Assert.NotEqual("借书证 00123", new RijndaelEncryption("otherkey").Decrypt(cipher));
        }

        [Fact]
        public void SymmetricRoundTrip()
        {
            string cipher = SymmetricEncryption.Encrypt("Password=abc;", "phrase", "salt", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256);
            Assert.Equal("Password=abc;", SymmetricEncryption.Decrypt(cipher, "phrase", "salt", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256));
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using ClientCore;
using Xunit;

namespace CncElectron.Tests.ClientCore
{
    public class RsaDecryptTests
    {
        [Fact]
        public void DecryptsWithTheMatchingPrivateKeyOnly()
        {
            using var rsa = RSA.Create(2048);
            using var other = RSA.Create(2048);
            var cipherText = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes("0123456789abcdef"), RSAEncryptionPadding.Pkcs1));

            Assert.Equal("0123456789abcdef", UniversalUtil.RSADecrypt(Convert.ToBase64String(rsa.ExportPkcs8PrivateKey()), cipherText));
            Assert.NotEqual("0123456789abcdef", UniversalUtil.RSADecrypt(Convert.ToBase64String(other.ExportPkcs8PrivateKey()), cipherText));
            Assert.Equal("", UniversalUtil.RSADecrypt("", cipherText));
        }
    }
}

/*
 * Checks that SyEncrypt returns the same JSON string when the same password is used, and fails
 * with a cryptographic exception under a different password.
 */
using Sy;
using Xunit;

namespace Game.Tests.Sy
{
	public class SyEncryptTest
	{
		[Fact]
		public void EncryptedTextDecryptsOnlyWithItsPassword()
		{
			string sealedText = SyEncrypt.EncryptString("{\"DomainApp\":\"127.0.0.1\"}", "pass");
			Assert.NotEqual("{\"DomainApp\":\"127.0.0.1\"}", sealedText);
			Assert.Equal("{\"DomainApp\":\"127.0.0.1\"}", SyEncrypt.DecryptString(sealedText, "pass"));
			// ThrowsAny also passes on any subclass of CryptographicException, not only that exact
			// type.
			Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => SyEncrypt.DecryptString(sealedText, "other"));
		}
	}
}

/*
 * Tests that a request signature covers the device id, timestamp, nonce, body and secret together.
 * The first test changes each of the five one at a time and expects each change to fail; the
 * others check that blank, malformed or short signatures are refused, and that large inputs still
 * verify.
 */
using System;
using Intune.Shared;
using Xunit;

namespace Security.Tests
{
    public class SecuritySignerTests
    {
        private const string Body = "{\"action\":\"heartbeat\"}";

        [Fact]
        public void Verify_AcceptsComputedSignatureAndRefusesAnyChangedPart()
        {
            string secret = SecuritySigner.GenerateDeviceSecret();
            // Two calls must give different secrets, so each call makes a new random value.
            Assert.Equal(44, secret.Length);
            Assert.NotEqual(secret, SecuritySigner.GenerateDeviceSecret());

            string signature = SecuritySigner.ComputeSignature("dev1", 42, "n1", Body, secret);

            Assert.True(SecuritySigner.VerifySignature("dev1", 42, "n1", Body, secret, signature));
            // Each line below changes exactly one input and keeps the other four as signed.
            Assert.False(SecuritySigner.VerifySignature("dev2", 42, "n1", Body, secret, signature));
            Assert.False(SecuritySigner.VerifySignature("dev1", 43, "n1", Body, secret, signature));
            Assert.False(SecuritySigner.VerifySignature("dev1", 42, "n2", Body, secret, signature));
            // A single added space is enough to fail, so the body is signed byte for byte, not
            // parsed.
            Assert.False(SecuritySigner.VerifySignature("dev1", 42, "n1", Body + " ", secret, signature));
            Assert.False(SecuritySigner.VerifySignature("dev1", 42, "n1", Body, SecuritySigner.GenerateDeviceSecret(), signature));
        }

        /// <summary>
        /// Rows: whitespace only, a character outside the Base64 alphabet, and valid Base64 that
        /// decodes to just 3 bytes. VerifySignature must answer false for each instead of throwing.
        /// </summary>
        [Theory]
        [InlineData(" ")]
        [InlineData("not*base64")]
        [InlineData("AAAA")]
        public void Verify_RefusesBlankMalformedOrShortSignature(string signature)
        {
            Assert.False(SecuritySigner.VerifySignature("dev1", 42, "n1", Body, "secret", signature));
        }

        [Fact]
        public void Verify_AcceptsBodyAndSecretLargerThanStackBuffers()
        {
            // 2000 copies of a non-ASCII character make the encoded body longer than its character
            // count; with the 300-character secret, the sizes are chosen to pass the method's
            // stack buffers.
            string body = new string('ş', 2000);
            string secret = new string('k', 300);
            string signature = SecuritySigner.ComputeSignature("dev1", 42, "n1", body, secret);

            Assert.True(SecuritySigner.VerifySignature("dev1", 42, "n1", body, secret, signature));
            // Still fails on one added character, so the large path signs the whole body.
            Assert.False(SecuritySigner.VerifySignature("dev1", 42, "n1", body + "x", secret, signature));
        }
    }
}

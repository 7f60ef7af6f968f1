/*
 * Creates random device secrets and signs requests with HMAC-SHA256. The signed data is
 * "deviceId:timestamp:nonce:" followed by the body. The key is the UTF-8 bytes of the secret
 * string, so a Base64 secret is used as text, not decoded. Signing and verification share one
 * byte-level routine, so both build identical payloads. Scratch buffers sit on the stack for small
 * inputs and are rented from the shared pool otherwise, then returned in finally blocks.
 */
using System;
using System.Buffers;
using System.Security.Cryptography;
using System.Text;

namespace Intune.Shared
{
    public static class SecuritySigner
    {
        /// <summary>
        /// 32 random bytes encode to a 44-character Base64 string.
        /// </summary>
        public static string GenerateDeviceSecret()
        {
            Span<byte> buffer = stackalloc byte[32]; // 256-bit
            RandomNumberGenerator.Fill(buffer);
            return Convert.ToBase64String(buffer);
        }

        public static string ComputeSignature(string deviceId, long timestamp, string nonce, string body, string secret)
        {
            Span<byte> hashBytes = stackalloc byte[HMACSHA256.HashSizeInBytes];
            ComputeSignatureBytes(deviceId, timestamp, nonce, body, secret, hashBytes);
            return Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// secret must not be null. A null body is treated as empty, so null and "" produce the
        /// same signature.
        /// </summary>
        private static void ComputeSignatureBytes(string deviceId, long timestamp, string nonce, string body, string secret, Span<byte> destination)
        {
            // GetMaxByteCount is an upper bound, and the key is sliced to the real count after
            // encoding. A 44-character secret needs at most (44+1)*3 = 135 bytes, so it stays on
            // the stack.
            int secretMaxBytes = Encoding.UTF8.GetMaxByteCount(secret.Length);
            byte[]? rentedSecret = null;
            Span<byte> secretBytes = secretMaxBytes <= 256 ? stackalloc byte[secretMaxBytes] : (rentedSecret = ArrayPool<byte>.Shared.Rent(secretMaxBytes));

            try
            {
                int secretCount = Encoding.UTF8.GetBytes(secret, secretBytes);
                ReadOnlySpan<byte> keyBytes = secretBytes.Slice(0, secretCount);

                // Example: device "dev1", timestamp 42, nonce "n1" and body "{}" give the payload
                // "dev1:42:n1:{}".
                string prefix = $"{deviceId}:{timestamp}:{nonce}:";
                int totalChars = prefix.Length + (body?.Length ?? 0);
                int dataMaxBytes = Encoding.UTF8.GetMaxByteCount(totalChars);

                byte[]? rentedData = null;
                // Under the 1024-byte cutoff, a payload of up to about 340 characters stays on the
                // stack, since (340+1)*3 = 1023.
                Span<byte> dataBytes = dataMaxBytes <= 1024 ? stackalloc byte[dataMaxBytes] : (rentedData = ArrayPool<byte>.Shared.Rent(dataMaxBytes));

                try
                {
                    int prefixCount = Encoding.UTF8.GetBytes(prefix, dataBytes);
                    int bodyCount = 0;
                    if (!string.IsNullOrEmpty(body))
                    {
                        bodyCount = Encoding.UTF8.GetBytes(body, dataBytes.Slice(prefixCount));
                    }
                    ReadOnlySpan<byte> payloadBytes = dataBytes.Slice(0, prefixCount + bodyCount);

                    // Writes exactly 32 bytes, so destination must hold at least that.
                    HMACSHA256.HashData(keyBytes, payloadBytes, destination);
                }
                finally
                {
                    if (rentedData != null) ArrayPool<byte>.Shared.Return(rentedData);
                }
            }
            finally
            {
                if (rentedSecret != null) ArrayPool<byte>.Shared.Return(rentedSecret);
            }
        }

        /// <summary>
        /// Returns false instead of throwing for a blank signature or secret, malformed Base64, a
        /// wrong decoded length, or any error during hashing. Only the HMAC is compared; timestamp
        /// and nonce matter here only as signed data.
        /// </summary>
        public static bool VerifySignature(string deviceId, long timestamp, string nonce, string body, string secret, string signature)
        {
            if (string.IsNullOrWhiteSpace(signature) || string.IsNullOrWhiteSpace(secret))
            {
                return false;
            }

            try
            {
                // 48 bytes can hold the decoding of up to 64 Base64 characters. Longer input fails
                // TryFromBase64String and is rejected. A valid signature decodes to exactly 32
                // bytes.
                Span<byte> sigBytesBuffer = stackalloc byte[48];
                if (!Convert.TryFromBase64String(signature, sigBytesBuffer, out int written))
                {
                    return false;
                }

                if (written != HMACSHA256.HashSizeInBytes) return false;

                Span<byte> computedHash = stackalloc byte[HMACSHA256.HashSizeInBytes];
                ComputeSignatureBytes(deviceId, timestamp, nonce, body, secret, computedHash);

                // The comparison takes the same time wherever the bytes first differ, so timing
                // does not reveal how much of a signature matched.
                return CryptographicOperations.FixedTimeEquals(computedHash, sigBytesBuffer.Slice(0, HMACSHA256.HashSizeInBytes));
            }
            catch
            {
                return false;
            }
        }
    }
}

/*
 * Applies Triple DES with a fixed key and IV to Base64-encoded data. Encrypt decodes the Base64
 * input and encrypts its bytes, returning them as a UTF-8 string. Decrypt turns that string back
 * into bytes, decrypts them and returns Base64, so the two methods are inverses in their string
 * formats.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class TripleDesCipher
{
    internal static string Encrypt(
        string plainText)
    {
        var cryptoProvider = new TripleDESCryptoServiceProvider();

        // Each character is cast to its low byte, so both methods derive identical key and IV
        // bytes from the same literals.
        var key = "conqueringdream"
            .Select(c => (byte) c)
            .ToArray();
        var iv = "cryptorainbow"
            .Select(c => (byte) c)
            .ToArray();

        // The provider's default mode and padding are used, so Decrypt must use the same defaults.
        var encryptor = cryptoProvider.CreateEncryptor(key, iv);

        var clearBytes = Convert.FromBase64String(
            plainText);

        // TransformFinalBlock processes the whole input in one call, padding included.
        var encryptedBytes = encryptor.TransformFinalBlock(
            clearBytes,
            0,
            clearBytes.Length);

        return Encoding.UTF8.GetString(encryptedBytes);
    }

    internal static string Decrypt(string encryptedText)
    {
        var cryptoProvider = new TripleDESCryptoServiceProvider();

        var key = "conqueringdream"
            .Select(c => (byte) c)
            .ToArray();
        var iv = "cryptorainbow"
            .Select(c => (byte) c)
            .ToArray();

        var decryptor = cryptoProvider.CreateDecryptor(key, iv);

        var encryptedBytes = Encoding.UTF8.GetBytes(
            encryptedText);

        var clearBytes = decryptor.TransformFinalBlock(
            encryptedBytes,
            0,
            encryptedBytes.Length);

        // The decrypted bytes go back to Base64, the reverse of the Base64 decode in Encrypt.
        return Convert.ToBase64String(clearBytes);
    }
}

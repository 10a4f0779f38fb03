/*
 * Encrypts and decrypts setting strings with Windows DPAPI for the current user and fixed
 * additional entropy, carrying the encrypted bytes as Base64 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal class ProtectedSettingsCipher : MigrationContext
{
    private readonly byte[] AdditionalEntropy;
    private readonly string sourceEntropy = "Magnoise";

    public ProtectedSettingsCipher()
    {
        // Unprotect must get the same entropy bytes that Protect used, or decryption fails.
        AdditionalEntropy = Encoding.UTF8.GetBytes(sourceEntropy);
    }

    public string Protect(string textToProtect)
    {
        return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(textToProtect), AdditionalEntropy, DataProtectionScope.CurrentUser));
    }

    public string Unprotect(string textToUnprotect)
    {
        return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(textToUnprotect), AdditionalEntropy, DataProtectionScope.CurrentUser));
    }

    /// <summary>
    /// Returns null instead of throwing when the data can't be decrypted, as with data from another
    /// user; malformed Base64 still throws FormatException.
    /// </summary>
    public string TryUnprotect(string textToUnprotect)
    {
        try
        {
            return Unprotect(textToUnprotect);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}

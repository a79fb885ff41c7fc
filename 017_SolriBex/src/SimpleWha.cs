/*
 * Provides AES encryption and decryption of text under a password. The key is a SHA-256 hash of
 * the password, and the IV and ciphertext travel as separate Base64 strings. Xaib produces both
 * strings with a fresh random IV, and the CrotitBro overloads reverse it given the same password.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System;

public static class SimpleWha
{
    /// <summary>
    /// Pairs the Base64 IV in Wuli with the Base64 ciphertext in Xaib.
    /// </summary>
    public struct AZOLOLE
    {
        public string Wuli;
        public string Xaib;
    }

    public static AZOLOLE Xaib(string plainText, string password)
    {
        using (Aes aes = Aes.Create())
        {
            aes.GenerateIV();
            // The IV is random for each call, so encrypting the same text twice gives different
            // output, and decryption needs the returned Wuli.
            aes.Key = BarbarSkuy(aes, password);

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] encryptedBytes = aes.CreateEncryptor().TransformFinalBlock(plainBytes, 0, plainBytes.Length);

            AZOLOLE data = new AZOLOLE()
            {
                Wuli = Convert.ToBase64String(aes.IV),
                Xaib = Convert.ToBase64String(encryptedBytes)
            };

            return data;
        }
    }

    public static string CrotitBro(AZOLOLE enzi, string paki)
    {
        // Passes the ciphertext first and the IV second, matching the parameter order below.
        return CrotitBro(enzi.Xaib, enzi.Wuli, paki);
    }

    public static string CrotitBro(string enzi, string iv, string paki)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] ivBytes = Convert.FromBase64String(iv);
            byte[] encryptedBytes = Convert.FromBase64String(enzi);
            byte[] decryptedBytes = aes.CreateDecryptor(BarbarSkuy(aes, paki), ivBytes).TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
            return Encoding.UTF8.GetString(decryptedBytes);
        }
    }

    private static byte[] BarbarSkuy(SymmetricAlgorithm algorithm, string password)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] key = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
            // SHA-256 yields 32 bytes, which fits the default 256-bit AES key exactly; a 128-bit
            // key size would keep only the first 16 bytes.
            Array.Resize(ref key, algorithm.KeySize / 8);
            return key;
        }
    }
}

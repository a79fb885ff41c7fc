/*
 * Builds time-limited Google Cloud Storage GET URLs for objects at bucket/platform/target. It
 * signs them with the RSA key of a service account parsed from JSON key text, and appends the
 * access id, expiry and signature as query parameters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Google.Apis.Auth.OAuth2;
using UnityEngine;

public static class GcsSignedURLGenerator
{
    public static string GenerateSignedUrl(string bucketName, string target, string key, int expirationInMinutes = 5)
    {
        // Fills the platform segment from RuntimePathResolver, so callers pass only the path below
        // that folder.
        return GenerateSignedUrl(bucketName, RuntimePathResolver.GetPlatformFolderForRuntime(), target, key, expirationInMinutes);
    }

    public static string GenerateSignedUrl(string bucketName, string platform, string target, string key, int expirationInMinutes = 5)
    {
        GoogleCredential credential;

        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(key)))
        {
            credential = GoogleCredential.FromStream(stream);
        }

        // Only a service-account credential carries the private key and client id used below, so
        // other credential types end here with an exception.
        var serviceAccountCredential = credential.UnderlyingCredential as ServiceAccountCredential;
        if (serviceAccountCredential == null)
        {
            throw new InvalidOperationException("The provided credentials are not a service account.");
        }
        DateTime expiration = DateTime.UtcNow.AddMinutes(expirationInMinutes);
        // The lines are the verb, an empty Content-MD5, an empty Content-Type, the expiry and the
        // resource. For example, bucket b, platform StandaloneOSX and target catalog.json give
        // /b/StandaloneOSX/catalog.json. The same expiry must appear in the Expires parameter.
        string stringToSign = $"GET\n\n\n{expiration.ToUnixTimeSeconds()}\n/{bucketName}/{platform}/{target}";
        byte[] signature;

        using (var rsa = new RSACryptoServiceProvider())
        {
            rsa.ImportParameters(serviceAccountCredential.Key.ExportParameters(true));
            signature = rsa.SignData(Encoding.UTF8.GetBytes(stringToSign), "SHA256");
        }

        // Base64 output can contain +, / and =, so it is escaped before being used as a query
        // value.
        string encodedSignature = Uri.EscapeDataString(Convert.ToBase64String(signature));

        string signedUrl = $"https://storage.googleapis.com/{bucketName}/{platform}/{target}" +
                       $"?GoogleAccessId={serviceAccountCredential.Id}" +
                       $"&Expires={expiration.ToUnixTimeSeconds()}" +
                       $"&Signature={encodedSignature}";


        return signedUrl;
    }

}

public static class DateTimeExtensions
{
    public static long ToUnixTimeSeconds(this DateTime dateTime)
    {
        return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
    }
}

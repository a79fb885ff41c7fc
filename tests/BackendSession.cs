using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Servers;

namespace Program.Tests
{
    /// <summary>A sign-in on the backend stand-in by e-mail code, as a user does it (the code read from what the server printed).</summary>
    internal static class BackendSession
    {
        internal static string SignIn(BackendServer backend, string email)
        {
            using var http = new HttpClient();
            string Post(string path, object body) =>
                http.PostAsync("http://127.0.0.1:" + backend.Port + path, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            Post("/ms/auth/v1/login/email/otp", new { email });
            return (string)JObject.Parse(Post("/ms/auth/v1/login/email/verify", new { email, otp = backend.CodeFor(email) }))["access_token"];
        }
    }
}

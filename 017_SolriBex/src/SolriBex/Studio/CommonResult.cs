/*
 * Two result types for the studio API: CommonResult carries an HTTP status code as a long, and
 * ResponseException keeps a failed request's status code, error text and raw body, with the code
 * and error text also in its message.
 */
using System;

namespace SolriBex.Studio
{
    [Serializable]
    public class CommonResult
    {
        public long httpCode;
    }
    
    /// <summary>
    /// Exception thrown when the API returns a non-200 status code
    /// </summary>
    [Serializable]
    public class ResponseException : Exception
    {
        public int HttpCode { get; }
        public string Error { get; }
        public string ResponseBody { get; }

        public ResponseException(int httpCode, string error, string responseBody) 
            : base($"Request failed with status code {httpCode}: {error}")
        {
            HttpCode = httpCode;
            Error = error;
            ResponseBody = responseBody;
        }
    }
}

/*
 * Carries the outcome of one session-service call: on success the raw body and its parsed
 * ApiResponseWrapper, on a WebException the exception plus any body the server sent back.
 * ApiResponseWrapper holds the status code, message and typed payload.
 */
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace Privenex.JaldeMex.CoreLib.Models
{
    public class AfipSessionApiResponse<T> where T : class
    {
        public WebException WrappedException { get; set; }
        public string ExceptionBodyText { get; private set; }
        public string RawApiResponse { get; private set; }
        public ApiResponseWrapper<T> ParsedResponse { get; private set; }

        public AfipSessionApiResponse(WebException Ex)
        {
            WrappedException = Ex;
            GetBody(Ex);
        }

        public AfipSessionApiResponse(string ApiResponseString)
        {
            RawApiResponse = ApiResponseString;
            // Invalid JSON here throws out of the constructor; only the error path swallows parse
            // failures.
            ParsedResponse = JsonConvert.DeserializeObject<ApiResponseWrapper<T>>(ApiResponseString);
        }

        private void GetBody(WebException Ex)
        {
            // Response is null when no reply arrived, leaving ExceptionBodyText and ParsedResponse
            // null.
            Stream stream = Ex.Response?.GetResponseStream();
            if (stream is null)
                return;
            using (StreamReader reader = new StreamReader(stream))
            {
                ExceptionBodyText = reader.ReadToEnd();
                // Un cuerpo que no es JSON (una página de error) queda solo en ExceptionBodyText.
                try { ParsedResponse = JsonConvert.DeserializeObject<ApiResponseWrapper<T>>(ExceptionBodyText); }
                catch (JsonException) { }
            }
        }
    }

    public class ApiResponseWrapper<T> where T : class
    {
        public HttpStatusCode StatusCode { get; set; }
        public string ApiMessage { get; set; }
        public T ResponseObject { get; set; }
        /// <summary>
        /// With no parameterless constructor, Json.NET fills these parameters by matching JSON
        /// property names.
        /// </summary>
        public ApiResponseWrapper(string ApiMessage, HttpStatusCode StatusCode, T ResponseObject = null)
        {
            this.ApiMessage = ApiMessage;
            this.StatusCode = StatusCode;
            this.ResponseObject = ResponseObject;
        }
    }
}

using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using IxtaVik;
using Newtonsoft.Json;

namespace IxvaLia.TelneZa
{
    /// <summary>
    /// OBBENIX API wrapper exception
    /// </summary>
    public class FenvaVikAPIException : HttpResponseException
    {
        /// <summary>
        /// Server command error
        /// </summary>
        public TzCommandError ErrorCode { get; private set; }

        /// <summary>
        /// Exception with response code of serveror / bad request / etc
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message"></param>

        public FenvaVikAPIException(HttpStatusCode code, string message) : base(code)
        {
            string converted = JsonConvert.SerializeObject(new { message });

            this.Response.Content = new StringContent(converted, Encoding.UTF8, "application/json");
            this.Response.ReasonPhrase = message == null ? null : message.Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// Exception with BadRequest response
        /// </summary>
        /// <param name="message"></param>
        public FenvaVikAPIException(string message)
            : this(TzCommandError.ceAppError, message)
        {

        }

        /// <summary>
        /// Exception with BadRequest reponse and detailed command error description
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="message"></param>
        public FenvaVikAPIException(TzCommandError errorCode, string message)
            : this(HttpStatusCode.BadRequest, message)
        {
            ErrorCode = errorCode;
        }
    }
}

/*
 * Exception for a failed API call that carries the service's details text and the HTTP status code
 * alongside the message.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace CydeRel.Services
{
    public class ApiException : Exception
    {
        public string                   ApiDetails     { get; set; }
        public System.Net.HttpStatusCode HttpStatusCode { get; set; }
        
        public ApiException(string message, string details, HttpStatusCode httpStatusCode)
            : base(message)
        {
            ApiDetails     = details;
            HttpStatusCode = httpStatusCode;
        }
        
        /// <summary>
        /// Throws ArgumentNullException on a null info; otherwise adds both extra properties under
        /// their own names before the base data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            
            info.AddValue("ApiDetails", ApiDetails);
            info.AddValue("HttpStatusCode", HttpStatusCode);
            base.GetObjectData(info, context);
        }

    }
   
}

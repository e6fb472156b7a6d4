/*
 * Outcome of a web call: an error flag plus the response body or error message.
 */
using System;

namespace BelbeTro.Mobile.Code.Entities
{
    public class Result
    {
        public Boolean Error { get; set; }
        public String Message { get; set; }
    }
}

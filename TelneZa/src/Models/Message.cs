/*
 * Three single-string holders: an error message text, a plain message and a redirect address.
 */
namespace TelneZa.Models
{
    class ErrorMessage
    {
        public string message { get; set; }
    }

    class Message
    {
        public string msg { get; set; }
    }

    class Redirect
    {
        public string address { get; set; }
    }
}

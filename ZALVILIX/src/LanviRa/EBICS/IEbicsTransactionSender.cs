/*
 * Sends a message given as text and returns a string result.
 */
namespace LanviRa.EBICS
{
    public interface IEbicsTransactionSender
    {
        string Send(string text);
    }
}

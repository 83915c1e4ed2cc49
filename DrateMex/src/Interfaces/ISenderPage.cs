/*
 * Lets a page receive a message as an identifier plus a string value.
 */
namespace DrateMex.Interfaces
{
    public interface ISenderPage
    {
        void Perform(string messageIdentifier, string messageValue);
    }
}

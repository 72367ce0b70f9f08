/*
 * Declares a callback taking a server name and an untyped payload object.
 */
namespace CyteNix.Data.Monitor
{
    public delegate void TextLinesFilledHandler(string serverName, object b);
}

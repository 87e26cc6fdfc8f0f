/*
 * Exception carrying a message and, optionally, the exception that caused it.
 */
namespace Privaria.Office.Windows;

public class OfficeException : Exception
{
    public OfficeException(string message, Exception? inner = null) : base(message, inner) { }
}

/*
 * Three severity levels for a message: information, warning and error.
 */
namespace SYRIVO.Setup.Updater
{
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }
}

/*
 * ConnectionException subtype taking a message and optional inner exception; its internal
 * constructors limit creation to this assembly.
 */
namespace VoiceSync.Connection.Exceptions; 

public class CameraHubConnectionIssueException : ConnectionException
{
    internal CameraHubConnectionIssueException(string message)
        : base(message)
    {
    }

    internal CameraHubConnectionIssueException(string message, Exception innerException) 
        : base(message, innerException)
    {
    }
}

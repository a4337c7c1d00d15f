/*
 * Maps an incoming Method to the DTO type that matches its message. Only StateChange,
 * ReadingLineChange and ProcessingChange map, and any other value throws
 * ArgumentOutOfRangeException.
 */
namespace VoiceSync.Connection.DTO;

public static class MethodExtension
{
    public static Type GetDtoTypeForMethod(this Method method)
    {
        return method switch
        {
            Method.StateChange => typeof(LoadModelDto),
            Method.ReadingLineChange => typeof(ReadingLineChangedDto),
            Method.ProcessingChange => typeof(ProcessingDto),
            _ => throw new ArgumentOutOfRangeException(nameof(method), method, null)
        };
    }
}

/*
 * Builds the outgoing StateReport call, whose params value carries the current VoiceSyncState
 * under "state" and the Device under "deviceType".
 */
using System.Text.Json.Serialization;
using VoiceSync.StateMachine;

namespace VoiceSync.Connection.DTO;

public record StateReportDto : BaseOutgoingParameterControlDto<StateChangeRequest>
{
    /// <summary>
    /// StateReport is one of the three methods the method converter can write.
    /// </summary>
    public StateReportDto(int Id, VoiceSyncState state, Device device) : base(Id, Method.StateReport, new StateChangeRequest(state, device))
    {
    }
}

public record StateChangeRequest(VoiceSyncState State, Device DeviceType)
{
    [JsonPropertyName("state")]
    public VoiceSyncState State { get; init; } = State;
    
    [JsonPropertyName("deviceType")]
    public Device DeviceType { get; init; } = DeviceType;
}

namespace WhisperSharp.OpenVINO;

public static class OpenVinoDeviceExtension
{
    /// <summary>
    /// The device name that whisper_ctx_init_openvino_encoder takes, such as "CPU".
    /// </summary>
    public static string FriendlyName(this OpenVinoDevice device) => device switch
    {
        OpenVinoDevice.CPU => "CPU",
        OpenVinoDevice.GPU => "GPU",
        OpenVinoDevice.NPU => "NPU",
        _ => throw new ArgumentOutOfRangeException(nameof(device), device, null)
    };
}

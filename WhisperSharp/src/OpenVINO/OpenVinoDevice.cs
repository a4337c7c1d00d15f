/*
 * Device choices for OpenVINO; NONE is 0, which is the value of an unset field.
 */
namespace WhisperSharp.OpenVINO;

public enum OpenVinoDevice
{
    NONE,
    CPU,
    GPU,
    NPU,
}

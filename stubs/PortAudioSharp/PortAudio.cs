// Stand-in for the PortAudioSharp2 package, which is not served here (stubs/PortAudioSharp): only
// the members VoiceSync calls, passed on to Debian's PortAudio (libportaudio.so.2, package
// libportaudio2) by P/Invoke.
using System.Runtime.InteropServices;

namespace PortAudioSharp;

public enum SampleFormat : ulong
{
    Float32 = 0x1,
}

[Flags]
public enum StreamFlags : ulong
{
    ClipOff = 0x1,
}

/// <summary>
/// <c>PaStreamCallbackFlags</c>, handed to the callback as PortAudio reports them.
/// </summary>
[Flags]
public enum StreamCallbackFlags : ulong
{
}

public enum StreamCallbackResult
{
    Continue = 0,
    Abort = 2,
}

/// <summary>
/// <c>PaDeviceInfo</c>
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DeviceInfo
{
    public int structVersion;
    [MarshalAs(UnmanagedType.LPUTF8Str)]
    public string name;
    public int hostApi;
    public int maxInputChannels;
    public int maxOutputChannels;
    public double defaultLowInputLatency;
    public double defaultLowOutputLatency;
    public double defaultHighInputLatency;
    public double defaultHighOutputLatency;
    public double defaultSampleRate;
}

/// <summary>
/// <c>PaStreamParameters</c>; the sample format is an unsigned long natively.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct StreamParameters
{
    public int device;
    public int channelCount;
    public SampleFormat sampleFormat;
    public double suggestedLatency;
    public IntPtr hostApiSpecificStreamInfo;
}

[StructLayout(LayoutKind.Sequential)]
public struct StreamCallbackTimeInfo
{
    public double inputBufferAdcTime;
    public double currentTime;
    public double outputBufferDacTime;
}

public static class PortAudio
{
    internal const string LibraryName = "libportaudio.so.2";

    public static void Initialize() => Check(Pa_Initialize());

    public static void Terminate() => Pa_Terminate();

    public static int DeviceCount => Check(Pa_GetDeviceCount());

    /// <summary>
    /// The index of the default input, or -1 where there is none.
    /// </summary>
    public static int DefaultInputDevice => Pa_GetDefaultInputDevice();

    public static DeviceInfo GetDeviceInfo(int device)
    {
        var info = Pa_GetDeviceInfo(device);
        if (info == IntPtr.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(device), device, "No such PortAudio device");
        }
        return Marshal.PtrToStructure<DeviceInfo>(info);
    }

    /// <summary>
    /// PortAudio errors are negative; they are thrown with PortAudio's own text.
    /// </summary>
    internal static int Check(int result) =>
        result >= 0 ? result : throw new InvalidOperationException(Marshal.PtrToStringUTF8(Pa_GetErrorText(result)));

    [DllImport(LibraryName)] private static extern int Pa_Initialize();
    [DllImport(LibraryName)] private static extern int Pa_Terminate();
    [DllImport(LibraryName)] private static extern int Pa_GetDeviceCount();
    [DllImport(LibraryName)] private static extern int Pa_GetDefaultInputDevice();
    [DllImport(LibraryName)] private static extern IntPtr Pa_GetDeviceInfo(int device);
    [DllImport(LibraryName)] private static extern IntPtr Pa_GetErrorText(int errorCode);
}

/// <summary>
/// One PortAudio stream driven by a callback.
/// </summary>
public sealed class Stream : IDisposable
{
    public delegate StreamCallbackResult Callback(IntPtr input, IntPtr output, uint frameCount,
        ref StreamCallbackTimeInfo timeInfo, StreamCallbackFlags statusFlags, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NativeCallback(IntPtr input, IntPtr output, nuint frameCount,
        ref StreamCallbackTimeInfo timeInfo, StreamCallbackFlags statusFlags, IntPtr userData);

    private IntPtr handle;

    // Held for the stream's lifetime, so the native side never calls a collected delegate.
    private readonly NativeCallback nativeCallback;

    public Stream(StreamParameters? inParams, StreamParameters? outParams, double sampleRate, uint framesPerBuffer,
        StreamFlags streamFlags, Callback callback, IntPtr userData)
    {
        nativeCallback = (IntPtr input, IntPtr output, nuint frameCount, ref StreamCallbackTimeInfo timeInfo,
                StreamCallbackFlags statusFlags, IntPtr data) =>
            (int)callback(input, output, (uint)frameCount, ref timeInfo, statusFlags, data);
        var inPointer = ToNative(inParams);
        var outPointer = ToNative(outParams);
        try
        {
            PortAudio.Check(Pa_OpenStream(out handle, inPointer, outPointer, sampleRate, framesPerBuffer, streamFlags,
                nativeCallback, userData));
        }
        finally
        {
            Marshal.FreeHGlobal(inPointer);
            Marshal.FreeHGlobal(outPointer);
        }
    }

    /// <summary>
    /// PortAudio takes a null pointer for a direction the stream does not use.
    /// </summary>
    private static IntPtr ToNative(StreamParameters? parameters)
    {
        if (parameters is not { } value)
        {
            return IntPtr.Zero;
        }
        var pointer = Marshal.AllocHGlobal(Marshal.SizeOf<StreamParameters>());
        Marshal.StructureToPtr(value, pointer, false);
        return pointer;
    }

    public void Start() => PortAudio.Check(Pa_StartStream(handle));

    /// <summary>
    /// A stream that its callback already aborted is stopped as well, so the error is not thrown.
    /// </summary>
    public void Stop() => Pa_StopStream(handle);

    public void Dispose()
    {
        if (handle != IntPtr.Zero)
        {
            Pa_CloseStream(handle);
            handle = IntPtr.Zero;
        }
    }

    [DllImport(PortAudio.LibraryName)]
    private static extern int Pa_OpenStream(out IntPtr stream, IntPtr inputParameters, IntPtr outputParameters, double sampleRate, nuint framesPerBuffer, StreamFlags streamFlags,
        NativeCallback streamCallback, IntPtr userData);

    [DllImport(PortAudio.LibraryName)] private static extern int Pa_StartStream(IntPtr stream);
    [DllImport(PortAudio.LibraryName)] private static extern int Pa_StopStream(IntPtr stream);
    [DllImport(PortAudio.LibraryName)] private static extern int Pa_CloseStream(IntPtr stream);
}

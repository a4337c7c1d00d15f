/*
 * Walks the RIFF chunks in order after the 12-byte header. The fmt chunk sets the channel count
 * and must match the one supported format, and other chunks are skipped. The first data chunk is
 * decoded and returned at once, so nothing after it is read. Running past the end of the stream
 * surfaces as CorruptedWaveException.
 */
using System.Text;

namespace WhisperSharp.Wave;

/// <summary>
/// Reads RIFF/WAVE files of 16-bit PCM at 16 kHz, the input whisper takes, into float samples;
/// the channels of each frame are averaged to mono.
/// </summary>
public static class WaveParser
{
    private const int SupportedSampleRate = 16000;
    private const int SupportedBitsPerSample = 16;
    private const int PcmFormat = 1;

    /// <exception cref="CorruptedWaveException">The stream is no complete RIFF/WAVE file.</exception>
    /// <exception cref="NotSupportedWaveException">The file is not 16-bit PCM at 16 kHz.</exception>
    public static float[] ReadSamples(Stream waveStream)
    {
        using var reader = new BinaryReader(waveStream, Encoding.ASCII, leaveOpen: true);
        try
        {
            // The RIFF size only has to be at least 4, room for the WAVE tag; it does not bound
            // the chunk walk.
            if (ReadTag(reader) != "RIFF" || reader.ReadInt32() < 4 || ReadTag(reader) != "WAVE")
            {
                throw new CorruptedWaveException("Missing RIFF/WAVE header");
            }

            int channels = 0;
            // Ends only by returning a data chunk or by throwing; a stream with no data chunk hits
            // EndOfStreamException in ReadInt32.
            while (true)
            {
                var chunkId = ReadTag(reader);
                var chunkSize = reader.ReadInt32();
                if (chunkSize < 0)
                {
                    throw new CorruptedWaveException($"Invalid size of chunk {chunkId}");
                }

                if (chunkId == "fmt ")
                {
                    var chunk = reader.ReadBytes(chunkSize);
                    if (chunk.Length < 16)
                    {
                        throw new CorruptedWaveException("Truncated fmt chunk");
                    }

                    // Only the first 16 bytes of a longer fmt chunk are read: channels at offset
                    // 2, sample rate at 4, bits per sample at 14.
                    var format = BitConverter.ToInt16(chunk, 0);
                    channels = BitConverter.ToInt16(chunk, 2);
                    var sampleRate = BitConverter.ToInt32(chunk, 4);
                    var bitsPerSample = BitConverter.ToInt16(chunk, 14);
                    if (format != PcmFormat || bitsPerSample != SupportedBitsPerSample || sampleRate != SupportedSampleRate || channels < 1)
                    {
                        throw new NotSupportedWaveException(
                            $"Only 16-bit PCM at 16 kHz is supported, not format {format} with {bitsPerSample} bits at {sampleRate} Hz and {channels} channel(s)");
                    }
                }
                else if (chunkId == "data")
                {
                    if (channels == 0)
                    {
                        throw new CorruptedWaveException("The data chunk comes before the fmt chunk");
                    }

                    var data = reader.ReadBytes(chunkSize);
                    if (data.Length < chunkSize)
                    {
                        throw new CorruptedWaveException("Truncated data chunk");
                    }

                    // Each frame takes 2 bytes per channel, so 10 stereo bytes give 2 frames and
                    // the trailing partial frame is dropped.
                    var samples = new float[data.Length / (2 * channels)];
                    for (var frame = 0; frame < samples.Length; frame++)
                    {
                        var sum = 0f;
                        for (var channel = 0; channel < channels; channel++)
                        {
                            // Dividing by 32768 maps -32768..32767 onto -1 to just under 1; stereo
                            // values 16384 and -16384 average to 0.
                            sum += BitConverter.ToInt16(data, (frame * channels + channel) * 2) / 32768f;
                        }
                        samples[frame] = sum / channels;
                    }
                    return samples;
                }
                else
                {
                    // Other chunks, such as LIST, are skipped; chunks are padded to an even size.
                    if (reader.ReadBytes(chunkSize + (chunkSize & 1)).Length < chunkSize)
                    {
                        throw new CorruptedWaveException($"Truncated chunk {chunkId}");
                    }
                }
            }
        }
        catch (EndOfStreamException e)
        {
            throw new CorruptedWaveException($"Unexpected end of the wave file: {e.Message}");
        }
    }

    /// <summary>
    /// Always 4 characters, because a short read at the end is padded with spaces; a tag compare
    /// then fails or the next ReadInt32 throws.
    /// </summary>
    private static string ReadTag(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4)).PadRight(4);
}

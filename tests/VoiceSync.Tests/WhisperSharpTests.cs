/*
 * Exercises the WhisperSharp wrapper directly: transcription, language detection, system info, a
 * failed model load, the OpenVINO switch and the forwarding of native log lines. Each test that
 * needs a model opens its own WhisperFactory on the small model that TestEnvironment writes once.
 * It builds an English processor through the factory's builder and holds the factory in a using.
 * WaveParserTests builds its input in memory with a RIFF writer whose header fields can be varied,
 * so each rejection can be reached.
 */
using Microsoft.Extensions.Logging;
using WhisperSharp;
using WhisperSharp.Exception;
using WhisperSharp.Logging;
using WhisperSharp.OpenVINO;
using WhisperSharp.Wave;
using Xunit;

namespace VoiceSync.Tests;

public class WhisperSharpTests
{
    private static string ModelFile => Path.Combine(TestEnvironment.ModelDirectory, "ggml-base.bin");

    /// <summary>
    /// Two seconds of noise; the small model transcribes anything into some words.
    /// </summary>
    private static float[] Audio()
    {
        // A fixed seed gives the same samples on every call, which the equality check between
        // Process and ProcessWithState depends on.
        var random = new Random(3);
        return Enumerable.Range(0, 32000).Select(_ => (random.NextSingle() - 0.5f) * 0.3f).ToArray();
    }

    private static async Task<WhisperProcessor> Processor(WhisperFactory factory) =>
        await factory.CreateBuilder().WithLanguage("en").Build();

    [Fact]
    public async Task Process_transcribes_into_segments()
    {
        using var factory = new WhisperFactory(ModelFile, useGpu: false);
        var processor = await Processor(factory);

        var segments = processor.Process(Audio()).ToList();

        Assert.NotEmpty(segments);
        Assert.Contains(segments, segment => segment.Trim().Length > 0);
    }

    [Fact]
    public async Task ProcessWithState_transcribes_as_Process_does()
    {
        using var factory = new WhisperFactory(ModelFile, useGpu: false);
        var processor = await Processor(factory);

        Assert.Equal(processor.Process(Audio()).ToList(), processor.ProcessWithState(Audio()).ToList());

        // Each state holds about 20 MB; one read only to its first segment is freed all the same.
        var audio = Audio();
        // Twenty states of about 20 MB would add roughly 400 MB if none were freed, so the 200 MB
        // bound fails in that case.
        var before = Environment.WorkingSet;
        for (var i = 0; i < 20; i++)
        {
            // First abandons the enumeration after one segment, so this checks that the state is
            // released even when reading stops early.
            _ = processor.ProcessWithState(audio).First();
        }
        Assert.True(Environment.WorkingSet - before < 200_000_000);
    }

    [Fact]
    public async Task DetectLanguage_gives_every_language_and_the_most_probable_is_among_them()
    {
        using var factory = new WhisperFactory(ModelFile, useGpu: false);
        var processor = await Processor(factory);

        var languages = processor.DetectLanguage(Audio()).ToList();
        var best = processor.DetectMostProbableLanguage(Audio());

        // whisper.cpp 1.8 names 100 languages, ids 0 to whisper_lang_max_id().
        Assert.Equal(100, languages.Count);
        // The number of distinct names equals the count only if no language appears twice.
        Assert.Equal(languages.Count, languages.Select(language => language.Language).Distinct().Count());
        Assert.Contains("en", languages.Select(language => language.Language));
        // The single best result must carry the highest probability in the full list and also be
        // one of its entries.
        Assert.Equal(languages.Max(language => language.Probability), best.Probability);
        Assert.Contains(best, languages);
    }

    [Fact]
    public void GetSystemInfo_can_be_read_again()
    {
        var first = WhisperInfo.GetSystemInfo();

        Assert.Contains("CPU", first);
        // A second call must return equal text.
        Assert.Equal(first, WhisperInfo.GetSystemInfo());
    }

    [Fact]
    public void A_file_that_is_no_model_does_not_load()
    {
        var path = Path.Combine(TestEnvironment.ConfigHome, "no-model.bin");
        File.WriteAllText(path, "this is no model");

        Assert.Throws<WhisperLoadModelException>(() => new WhisperFactory(path, useGpu: false));
    }

    [Fact]
    public void OpenVino_is_not_built_in()
    {
        using var factory = new WhisperFactory(ModelFile, useGpu: false);

        // The builder call itself throws, because this build has no OpenVINO support.
        Assert.Throws<WhisperVinoNotEnabledException>(() => factory.CreateBuilder().WithOpenVino(OpenVinoDevice.CPU));
    }

    [Fact]
    public void Whisper_log_lines_reach_the_logger_at_their_level()
    {
        var logger = new ListLogger<WhisperLogging>();
        WhisperLogging.Instance.Logger = logger;

        // Creating and disposing a factory is enough to load the model and emit the native load
        // lines.
        using (new WhisperFactory(ModelFile, useGpu: false))
        {
        }

        // The expected line carries ListLogger's level prefix and the whisper: prefix ahead of the
        // native text.
        Assert.True(logger.Entries.Contains("Information: whisper: whisper_model_load: n_vocab       = 51865"));
    }
}

public class WaveParserTests
{
    /// <summary>
    /// Samples are written in the order given, so for stereo they alternate left and right. The
    /// RIFF size counts 36 bytes of header fields, the ten-byte LIST chunk and the data.
    /// </summary>
    private static byte[] Wave(short format = 1, short channels = 2, int sampleRate = 16000, short bits = 16, params short[] samples)
    {
        using var memory = new MemoryStream();
        using var writer = new BinaryWriter(memory);
        writer.Write("RIFF"u8);
        writer.Write(36 + 8 + 2 + samples.Length * 2);
        writer.Write("WAVE"u8);
        writer.Write("fmt "u8);
        writer.Write(16);
        writer.Write(format);
        writer.Write(channels);
        writer.Write(sampleRate);
        // Byte rate and block align follow from the other fields: by default 16000 × 2 × 16 / 8 =
        // 64000 and 2 × 16 / 8 = 4.
        writer.Write(sampleRate * channels * bits / 8);
        writer.Write((short)(channels * bits / 8));
        writer.Write(bits);
        // A chunk of another kind, of odd size, to be skipped.
        writer.Write("LIST"u8);
        // The size 1 is odd, so one pad byte follows the data byte and a reader must skip two
        // bytes to reach the data chunk.
        writer.Write(1);
        writer.Write((byte)7);
        writer.Write((byte)0);
        writer.Write("data"u8);
        writer.Write(samples.Length * 2);
        foreach (var sample in samples)
        {
            writer.Write(sample);
        }
        writer.Flush();
        return memory.ToArray();
    }

    [Fact]
    public void Stereo_is_averaged_to_mono_floats()
    {
        // There are two stereo frames. (16384 + 0) / 2 = 8192 and 8192 / 32768 = 0.25. (−32768 +
        // −32768) / 2 = −32768, which gives −1.
        var samples = WaveParser.ReadSamples(new MemoryStream(Wave(samples: [16384, 0, -32768, -32768])));

        Assert.Equal([0.25f, -1f], samples);
    }

    [Fact]
    public void A_truncated_file_is_corrupted()
    {
        var wave = Wave(samples: [1, 2, 3, 4]);

        // Dropping three bytes cuts into the last sample, and RIFX is not a RIFF header, so both
        // inputs count as corrupted.
        Assert.Throws<CorruptedWaveException>(() => WaveParser.ReadSamples(new MemoryStream(wave[..^3])));
        Assert.Throws<CorruptedWaveException>(() => WaveParser.ReadSamples(new MemoryStream("RIFX"u8.ToArray())));
    }

    [Fact]
    public void Other_rates_and_formats_are_not_supported()
    {
        // 22050 Hz is rejected although the rest of the header is valid, and so is format 3, the
        // IEEE float format, at 32 bits.
        Assert.Throws<NotSupportedWaveException>(() => WaveParser.ReadSamples(new MemoryStream(Wave(sampleRate: 22050, samples: [0, 0]))));
        Assert.Throws<NotSupportedWaveException>(() => WaveParser.ReadSamples(new MemoryStream(Wave(format: 3, bits: 32, samples: [0, 0]))));
    }
}

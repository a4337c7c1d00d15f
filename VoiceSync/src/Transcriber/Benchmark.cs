/*
 * Transcribes one WAV file to time the model. The model files are made sure of first, and the file
 * is read once into mono float samples. Those samples are transcribed on the CPU and then, only
 * when the configured device is GPU, a second time on the GPU.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using VoiceSync.Config;
using VoiceSync.Interface;
using VoiceSync.Logging;
using WhisperSharp;
using WhisperSharp.Wave;

namespace VoiceSync.Transcriber;

/// <summary>
/// Times the configured model on a WAV file, on the CPU and, when the GPU is configured, there too.
/// </summary>
public class Benchmark(VoiceSyncConfig config, IModelDownload modelDownload, ILogger<Benchmark> logger) : IBenchmark
{
    public async Task BenchmarkFile(string file)
    {
        await modelDownload.EnsureIfModelAndEncoderExists();
        float[] samples;
        await using (var stream = File.OpenRead(file))
        {
            samples = WaveParser.ReadSamples(stream);
        }

        await Transcribe(samples, useGpu: false);
        if (config.DeviceType == DeviceType.GPU)
        {
            await Transcribe(samples, useGpu: true);
        }
    }

    private async Task Transcribe(float[] samples, bool useGpu)
    {
        // Started before the factory is built, so the logged time includes loading the model and
        // building the processor, not only processing.
        var stopwatch = Stopwatch.StartNew();
        using var factory = new WhisperFactory(config.VoiceSyncModelName, useGpu);
        var processor = await factory.CreateBuilder().WithLanguage(config.VoiceSyncLanguage).Build();
        var text = string.Concat(processor.Process(samples));
        logger.LogBenchmarkResult(useGpu ? DeviceType.GPU.ToString() : DeviceType.CPU.ToString(), stopwatch.Elapsed, text);
    }
}

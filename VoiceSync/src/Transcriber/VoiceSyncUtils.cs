/*
 * Makes sure the whisper model, and on macOS its CoreML encoder, are on disk, and fetches each one
 * from the configured download address when it is missing. The model is streamed straight into the
 * file at VoiceSyncModelName. The encoder comes as a zip unpacked into the model directory, where
 * its directory is later looked for by name.
 */
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using VoiceSync.Config;
using VoiceSync.Interface;
using VoiceSync.Logging;

namespace VoiceSync.Transcriber;

/// <summary>
/// Downloads the configured model, and on macOS its CoreML encoder, into VoiceSyncModelDirectory.
/// </summary>
public class VoiceSyncUtils(VoiceSyncConfig config, ILogger<VoiceSyncUtils> logger) : IModelDownload
{
    private string CoreMLEncoderDirectory =>
        Path.Combine(config.VoiceSyncModelDirectory, config.VoiceSyncModel.ToCoreMLEncoderName());

    public async Task EnsureIfModelAndEncoderExists()
    {
        // Only existence is checked, not size or content, so any file already at this path counts
        // as the model.
        if (!File.Exists(config.VoiceSyncModelName))
        {
            await DownloadModel();
        }

        if (OperatingSystem.IsMacOS() && !Directory.Exists(CoreMLEncoderDirectory))
        {
            await DownloadCoreMLEncoder();
        }
    }

    public async Task DownloadModel()
    {
        var modelName = config.VoiceSyncModel.ToModelName();
        logger.LogStartModelDownload(modelName);
        Directory.CreateDirectory(config.VoiceSyncModelDirectory);
        await using (var model = await Fetch(modelName))
        await using (var file = File.Create(config.VoiceSyncModelName))
        {
            await model.CopyToAsync(file);
        }
        logger.LogFinishModelDownload(modelName);
    }

    public async Task DownloadCoreMLEncoder()
    {
        logger.LogStartCoreMlEncoderDownload();
        Directory.CreateDirectory(config.VoiceSyncModelDirectory);
        await using (var archive = await Fetch(config.VoiceSyncModel.ToCoreMLEncoderName() + ".zip"))
        {
            // overwriteFiles lets a repeated download replace files left by an earlier one instead
            // of failing on them.
            await ZipFile.ExtractToDirectoryAsync(archive, config.VoiceSyncModelDirectory, overwriteFiles: true);
        }
        logger.LogFinishCoreMlEncoderDownload();
    }

    private static readonly HttpClient Client = new();

    /// <summary>
    /// Uri resolves the file name relative to the base address, so it replaces the base's last path
    /// segment unless that address ends with a slash.
    /// </summary>
    private Task<Stream> Fetch(string fileName) =>
        Client.GetStreamAsync(new Uri(new Uri(config.VoiceSyncModelDownloadAddress), fileName));
}

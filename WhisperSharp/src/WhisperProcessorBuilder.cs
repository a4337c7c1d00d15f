/*
 * Collects a language and optional OpenVINO encoder setup for one native context, then creates
 * WhisperProcessor instances from them. Build runs the processor constructor on a thread-pool
 * task, and each processor takes the language set at that moment.
 */
namespace WhisperSharp
{
    using System;
    using System.Threading.Tasks;

    using WhisperSharp.Exception;
    using WhisperSharp.LibraryLoader;
    using WhisperSharp.Native;
    using WhisperSharp.OpenVINO;

    public class WhisperProcessorBuilder
    {
        private IntPtr Context { get; }
        private string Language { get; set; } = "auto";

        internal WhisperProcessorBuilder(
          IntPtr context)
        {
            this.Context = context;
        }

        public WhisperProcessorBuilder WithLanguage(string language)
        {
            this.Language = language;
            return this;
        }

        public WhisperProcessorBuilder WithOpenVino(OpenVinoDevice device, string? modelPath = null, string? cacheDir = null)
        {
            // Initialises the encoder on the context itself, not on a processor; any nonzero
            // native result throws WhisperVinoNotEnabledException.
            if (Whisper.whisper_ctx_init_openvino_encoder(Context, modelPath, device.FriendlyName(), cacheDir) != 0)
            {
                throw new WhisperVinoNotEnabledException();
            }

            return this;
        }

        public Task<WhisperProcessor> Build()
        {
            return Task.Run(() => new WhisperProcessor(this.Language, this.Context));
        }
    }
}

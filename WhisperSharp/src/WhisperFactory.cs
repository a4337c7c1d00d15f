namespace WhisperSharp
{
    using System;
    using WhisperSharp.Exception;
    using WhisperSharp.LibraryLoader;
    using WhisperSharp.Native;

    /// <summary>
    /// Owns one native model context loaded from a file; processors built from it share that
    /// context, so it must outlive them and is freed once on Dispose.
    /// </summary>
    public class WhisperFactory : IDisposable
    {
        private IntPtr Context { get; }
        private bool WasDisposed { get; set;}

        /// <summary>
        /// Initializes a new instance of the <see cref="WhisperFactory"/> class.
        /// </summary>
        /// <param name="path">Path to GGML</param>
        /// <param name="useGpu">Use GPU if available (default: true)</param>
        /// <exception cref="WhisperLoadLibraryException">Could not load native library.</exception>
        /// <exception cref="WhisperLoadModelException">Could not load GGML model.</exception>
        public WhisperFactory(string path, bool useGpu = true)
        {
            // The native library is loaded lazily once; a failed load is reported here with its
            // message instead of failing later inside a native call.
            if (!NativeLibraryLoader.LibraryLoaded.Value.IsSuccess)
            {
                throw new WhisperLoadLibraryException(NativeLibraryLoader.LibraryLoaded.Value.ErrorMessage);
            }

            var wparams = WhisperContextParams.GetDefault();
            wparams.use_gpu = useGpu;

            // A zero handle means the model file could not be loaded; throwing here means a
            // constructed factory always holds a valid context.
            Context = Whisper.whisper_init_from_file_with_params(path, wparams);
            if (Context == IntPtr.Zero)
            {
                throw new WhisperLoadModelException();
            }
        }

        /// <summary>
        /// Creates the builder for building a new processor instance.
        /// </summary>
        /// <returns>A new <see cref="WhisperSharp.WhisperProcessorBuilder"/> instance.</returns>
        public WhisperProcessorBuilder CreateBuilder()
        {
            ObjectDisposedException.ThrowIf(this.WasDisposed, nameof(WhisperFactory));
            return new WhisperProcessorBuilder(this.Context);
        }

        /// <summary>
        /// Frees all memory allocated by the model.
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls return early so the context is never freed twice.
            if (this.WasDisposed)
            {
                return;
            }

            if (Context != IntPtr.Zero)
            {
                Whisper.whisper_free(Context);
            }

            WasDisposed = true;
        }  
    }
}

/*
 * Runs whisper transcription and language detection over float audio samples against one native
 * context, using a parameter value built once from whisper's greedy defaults. Process transcribes
 * on the context's own state, while ProcessWithState, DetectLanguage and
 * DetectMostProbableLanguage each create a separate native state and free it when done. Each of
 * these paths copies the samples into an array and pins it for the length of the native call. The
 * abort and segment hooks are static, so their delegates are shared by every processor; native
 * code reaches them through function pointers stored in the parameters.
 */
namespace WhisperSharp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    using WhisperSharp.Exception;
    using WhisperSharp.Extension;
    using WhisperSharp.LibraryLoader;
    using WhisperSharp.Native;

    public class WhisperProcessor
    {
        /// <summary>
        /// Native context handle supplied by the builder; this class never frees it
        /// (WhisperFactory.Dispose does), so the factory must outlive every use of the processor.
        /// </summary>
        private IntPtr Context { get; }
        private string Language { get; }
        private WhisperFullParams WhisperParameters { get; set; }
        /// <summary>
        /// Static, so one value serves every instance; while it is null the abort hook reports 0
        /// and processing continues.
        /// </summary>
        private static Func<bool> ShouldAbortCallback { get; set; }

        /// <summary>
        /// Takes whisper's greedy defaults for the given language and registers this class's
        /// abort and segment callbacks with them.
        /// </summary>
        /// <exception cref="WhisperParameterCreationException">whisper gave no default parameters.</exception>
        internal unsafe WhisperProcessor(string language, IntPtr context)
        {
            Context = context;
            Language = language;

            // Greedy defaults are fetched by pointer, copied into a managed value and the native
            // block freed straight away; only the copy is used by later calls.
            var paramsPtr = Whisper.whisper_full_default_params_by_ref(WhisperSamplingStrategy.Greedy);
            if (paramsPtr == IntPtr.Zero)
            {
                throw new WhisperParameterCreationException("Could not create the default parameters");
            }

            var parameters = Marshal.PtrToStructure<WhisperFullParams>(paramsPtr);
            Whisper.whisper_free_params(paramsPtr);

            parameters.language = language;
            // Function pointers to the static UnmanagedCallersOnly methods are stored, so native
            // code calls them directly, with no delegate object that must be kept alive.
            parameters.abort_callback = (IntPtr)(delegate* unmanaged[Cdecl]<byte>)&AbortCallback;
            parameters.new_segment_callback = (IntPtr)(delegate* unmanaged[Cdecl]<nint, nint, int, void>)&SegmentCallback;
            WhisperParameters = parameters;
        }

        /// <summary>
        /// C++ Callback for Abortion.
        /// </summary>
        /// <returns>
        /// 1 to abort, otherwise 0.
        /// </returns>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static byte AbortCallback()
        {
            // Maps the optional managed predicate to the byte native code expects: 1 aborts, 0
            // lets processing continue, including when no predicate is set.
            return (ShouldAbortCallback?.Invoke() ?? false) ? (byte)1 : (byte)0;
        }

        private static Action<string> NewSegmentCallback { get; set; }

        /// <summary>
        /// C++ callback that is invoked each time a new transcription segment is completed
        /// </summary>
        /// <param name="ctx">Pointer to the Whisper Context, unmanaged - Not used, but required by the C++ API</param>
        /// <param name="state">Pointer to the Whisper State.</param>
        /// <param name="nNew">
        /// Number of new segments since the last callback.
        /// </param>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static void SegmentCallback(nint ctx, nint state, int nNew)
        {
            // The hook reports only how many segments are new, so the last nNew are read: with 5
            // segments and nNew 2 the loop reads indices 3 and 4; Max keeps the start at 0 if nNew
            // exceeds the total.
            int nSegments = Whisper.whisper_full_n_segments_from_state(state);
            for (int i = Int32.Max(0, nSegments - nNew); i < nSegments; i++)
            {
                NewSegmentCallback?.Invoke(
                    Whisper.whisper_full_get_segment_text_from_state(state, i)
                      .ToUtf8String());
            }
        }

        public void SetLanguage(string language)
        {
            // The parameters are read, changed and written back as a whole value, so the new
            // language is what later native calls receive.
            var tmp = WhisperParameters;
            tmp.language = language;
            WhisperParameters = tmp;
        }

        public IEnumerable<string> ProcessWithState(IEnumerable<float> audioSamples)
        {
            // The state is created before any enumeration, so a failure here throws at call time
            // rather than when results are first read.
            IntPtr state = Whisper.whisper_init_state(Context);
            if (state == IntPtr.Zero)
            {
                throw new WhisperStateException("Could not initialize State");
            }

            // The state is freed inside the iterator once the enumeration ends or is disposed.
            try
            {
                // Calling the iterator method only builds the enumerator; the catch frees the
                // state if even that throws, because the iterator's own finally would never run.
                return ProcessInternalWithState(audioSamples, state);
            }
            catch
            {
                Whisper.whisper_free_state(state);
                throw;
            }
        }

        private IEnumerable<string> ProcessInternalWithState(IEnumerable<float> audioSamples, IntPtr state)
        {
            try
            {
                // Runs on the first MoveNext, not when ProcessWithState is called; segments are
                // read only after the whole transcription has finished.
                this.TranscribeWithState(audioSamples, state);

                int nSegments = Whisper.whisper_full_n_segments_from_state(state);
                for (int i = 0; i < nSegments; i++)
                {
                    yield return Whisper
                      .whisper_full_get_segment_text_from_state(state, i)
                      .ToUtf8String();
                }
            }
            finally
            {
                // Also runs when the caller stops enumerating early or the transcription throws.
                Whisper.whisper_free_state(state);
            }
        }

        private void TranscribeWithState(IEnumerable<float> audio, IntPtr state)
        {
            var audioArray = audio.ToArray();
            var memoryHandler = GCHandle.Alloc(audioArray, GCHandleType.Pinned);
            try
            {
                // A nonzero native result throws WhisperFullException; the finally unpins the
                // samples as the exception leaves.
                if (Whisper.whisper_full_with_state(Context, state, WhisperParameters, audioArray, audioArray.Length) != 0)
                {
                    throw new WhisperFullException();
                }
            }
            finally
            {
                memoryHandler.Free();
            }
        }

        /// <summary>
        /// Processes the specified raw audio samples.
        /// </summary>
        /// <param name="audioSamples">The raw audio samples.</param>
        /// <returns>Enumerable stream of segments. WARNING: the stream must be enumerated before starting a new processing, otherwise an exception occurs.</returns>
        public IEnumerable<string> Process(IEnumerable<float> audioSamples)
        {
            // Because Process is an iterator, this transcription starts on the first MoveNext; it
            // uses the context's own state, so segments are read back from the context rather than
            // from a separate state.
            this.Transcribe(audioSamples);

            var nSegments = Whisper.whisper_full_n_segments(Context);
            for (int i = 0; i < nSegments; i++)
            {
                yield return Whisper
                  .whisper_full_get_segment_text(Context, i)
                  .ToUtf8String();
            }
        }

        private void Transcribe(IEnumerable<float> audio)
        {
            var audioArray = audio.ToArray();
            var memoryHandler = GCHandle.Alloc(audioArray, GCHandleType.Pinned);
            try
            {
                if (Whisper.whisper_full(Context, WhisperParameters, audioArray, audioArray.Length) != 0)
                {
                    throw new WhisperFullException();
                }
            }
            finally
            {
                memoryHandler.Free();
            }
        }

        public IEnumerable<LanguageProbability> DetectLanguage(IEnumerable<float> audio)
        {
            IntPtr state = Whisper.whisper_init_state(Context);
            if (state == IntPtr.Zero)
            {
                throw new WhisperStateException("Could not initialize State");
            }

            try
            {
                // DetectLanguageInternal returns a fully built list, so all reads from the state
                // finish before the finally frees it; turning it into an iterator would move those
                // reads after the free.
                return this.DetectLanguageInternal(audio, state);
            }
            finally
            {
                Whisper.whisper_free_state(state);
            }
        }

        private IEnumerable<LanguageProbability> DetectLanguageInternal(IEnumerable<float> audio, IntPtr state)
        {
            // Detection works on the mel spectrogram held in the state, so the samples are
            // converted first.
            this.SetPcmToMel(audio, state);

            // One slot per language id, 0 to whisper_lang_max_id(); the native call fills in a
            // probability for each.
            float[] probabilities = new float[Whisper.whisper_lang_max_id() + 1];
            GCHandle handle = GCHandle.Alloc(probabilities, GCHandleType.Pinned);
            IList<LanguageProbability> result = new List<LanguageProbability>();
            try
            {
                // Offset 0 starts detection at the beginning of the audio; the returned id is not
                // used here because every language's probability is collected.
                Whisper.whisper_lang_auto_detect_with_state(Context, state, 0, WhisperParameters.n_threads, probabilities);

                for (int i = 0; i < probabilities.Length; i++)
                {
                    // Ids with no name in the native table give a null pointer and are left out,
                    // so the result can hold fewer entries than the array.
                    if (Whisper.whisper_lang_str(i) is IntPtr langPointer
                        && langPointer != IntPtr.Zero)
                    {
                        var language = Marshal.PtrToStringAnsi(langPointer);
                        result.Add(new(language!, probabilities[i]));
                    }
                }
            }
            finally
            {
                handle.Free();
            }

            return result;
        }

        public LanguageProbability DetectMostProbableLanguage(IEnumerable<float> audio)
        {
            IntPtr state = Whisper.whisper_init_state(Context);
            if (state == IntPtr.Zero)
            {
                throw new WhisperStateException("Could not initialize State");
            }

            try
            {
                return this.DetectMostProbableLanguageInternal(audio, state);
            }
            finally
            {
                Whisper.whisper_free_state(state);
            }
        }

        private LanguageProbability DetectMostProbableLanguageInternal(IEnumerable<float> audio, IntPtr state)
        {
            this.SetPcmToMel(audio, state);

            float[] probabilities = new float[Whisper.whisper_lang_max_id() + 1];
            GCHandle handle = GCHandle.Alloc(probabilities, GCHandleType.Pinned);
            try
            {
                // A negative id means detection failed and yields the default ("auto", 0);
                // otherwise the id indexes both the name table and the filled array, e.g. id 2
                // reports probabilities[2].
                int detectedLangId = Whisper.whisper_lang_auto_detect_with_state(Context, state, 0, WhisperParameters.n_threads, probabilities);
                if (detectedLangId < 0)
                {
                    return LanguageProbability.Default();
                }

                return new LanguageProbability(
                    Marshal.PtrToStringAnsi(Whisper.whisper_lang_str(detectedLangId)) ?? string.Empty,
                    probabilities[detectedLangId]);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Stores the mel spectrogram of the samples in the given state, which both detection paths
        /// need before auto-detection; the array stays pinned only for the native call.
        /// </summary>
        private void SetPcmToMel(IEnumerable<float> audio, nint state)
        {
            var audioArray = audio.ToArray();
            var memoryHandler = GCHandle.Alloc(audioArray, GCHandleType.Pinned);
            try
            {
                Whisper.whisper_pcm_to_mel_with_state(Context, state, audioArray, audioArray.Length, WhisperParameters.n_threads);
            }
            finally
            {
                memoryHandler.Free();
            }
        }
    }
}

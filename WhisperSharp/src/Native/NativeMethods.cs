using System.Runtime.InteropServices;
using WhisperSharp.Ggml;
using OpenVinoDevice = WhisperSharp.OpenVINO.OpenVinoDevice;

namespace WhisperSharp.Native;

/// <summary>
/// P/Invoke declarations for the whisper native library. They resolve by name only after
/// NativeLibraryLoader has loaded the platform file, because the runtime matches an already loaded
/// module.
/// </summary>
internal static class Whisper
{
    private const string LibraryName = "whisper";

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_lang_id(
        string lang
    );

    /// <summary>
    /// Returns a context pointer that the caller owns and must release with whisper_free. A zero
    /// pointer means the model could not be loaded.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_init_from_file_with_params(
        [MarshalAs(UnmanagedType.LPStr)] string path,
        WhisperContextParams whisperContextParams
    );

    /// <summary>
    /// This context has no decoding state. Each run needs a state from whisper_init_state, paired
    /// with whisper_free_state.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_init_from_file_with_params_no_state(
        [MarshalAs(UnmanagedType.LPStr)] string path,
        WhisperContextParams whisperContextParams
    );

    /// <summary>
    /// Returns a native params block that must be released with whisper_free_params once it has
    /// been copied into a WhisperFullParams.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_full_default_params_by_ref(
        WhisperSamplingStrategy strategy
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void whisper_free_params(
        IntPtr paramsPtr
    );

    /// <summary>
    /// Returns a native context params block that must be released with
    /// whisper_free_context_params once it has been copied into a WhisperContextParams.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_context_default_params_by_ref();

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void whisper_free_context_params(
        IntPtr paramsPtr
    );

    /// <summary>
    /// The params struct is passed by value, so the field layout and order must match the native
    /// struct exactly. nSamples must not exceed samples.Length.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_full_with_state(
        IntPtr context,
        IntPtr state,
        WhisperFullParams parameters,
        float[] samples,
        int nSamples
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_full(
        IntPtr context,
        WhisperFullParams parameters,
        float[] samples,
        int nSamples
    );
    
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_full_n_segments_from_state(
        IntPtr state
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_full_n_segments(
        IntPtr context
    );

    /// <summary>
    /// Returns a pointer into native memory that stays valid only while the state lives. It should
    /// be decoded with ToUtf8String rather than as ANSI.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_full_get_segment_text_from_state(
        IntPtr state,
        int index
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_full_get_segment_text(
        IntPtr context,
        int index
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void whisper_free(
        IntPtr context
    );

    /// <summary>
    /// Returns a pointer into whisper's static buffer, which must not be freed; read it with
    /// ToUtf8String.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_print_system_info();

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_ctx_init_openvino_encoder(
        IntPtr context,
        string modelPath,
        string device,
        string cacheDir
    );

    /// <summary>
    /// The callback pointer must stay alive for as long as the native side may log. A collected
    /// delegate would leave it pointing at freed code.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern void whisper_log_set(
        IntPtr logCallback,
        IntPtr user_data
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern int whisper_lang_max_id();

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_lang_str(
        int id
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern string whisper_lang_str_full(
        int id
    );

    /// <summary>
    /// lang_probs must hold at least whisper_lang_max_id() + 1 entries, one for each language id.
    /// </summary>
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_lang_auto_detect_with_state(
        IntPtr ctx,
        IntPtr state,
        int offset_ms,
        int n_threads,
        float[] lang_probs
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_set_mel_with_state(
        IntPtr ctx,
        IntPtr state,
        float[] data,
        int n_len,
        int n_mel
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int whisper_pcm_to_mel_with_state(
        IntPtr ctx,
        IntPtr state,
        float[] samples,
        int n_samples,
        int n_threads
    );

    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr whisper_init_state(
        IntPtr context
    );
    
    [DllImport(LibraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void whisper_free_state(
        IntPtr state
    );

}

/// <summary>
/// <c>enum ggml_log_level</c>
/// </summary>
internal enum GgmlLogLevel
{
    /// <summary>
    /// The values mirror the native enum numbering, so a reorder would change which level gets
    /// reported.
    /// </summary>
    None = 0,
    Debug = 1,
    Info = 2,
    Warn = 3,
    Error = 4,
    Cont = 5,
}

/// <summary>
/// <c>whisper_sampling_strategy</c>
/// </summary>
internal enum WhisperSamplingStrategy
{
    /// <summary>
    /// The native strategy is read as an int. Greedy must stay 0 and BeamSearch 1.
    /// </summary>
    Greedy,
    BeamSearch,
}

[StructLayout(LayoutKind.Sequential)]
internal struct WhisperAheads
{
    /// <summary>
    /// nuint matches the native size_t, so the struct is 16 bytes on 64-bit and 8 bytes on 32-bit.
    /// </summary>
    internal nuint n_heads;
    internal IntPtr heads; // const whisper_ahead *
}

[StructLayout(LayoutKind.Sequential)]
internal struct WhisperAhead
{
    internal int n_text_layer;
    internal int n_head;
}

/// <summary>
/// <c>struct whisper_full_params</c>
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct WhisperFullParams
{
    /// <summary>
    /// Sequential layout must follow the native field order exactly. Adding, removing or reordering
    /// a field shifts every later offset.
    /// </summary>
    internal WhisperSamplingStrategy strategy;

    internal int n_threads;
    internal int n_max_text_ctx; // max tokens to use from past text as prompt for the decoder
    internal int offset_ms; // start offset in ms
    internal int duration_ms; // audio duration to process in ms

    /// <summary>
    /// Native bool is one byte. Without I1 the marshaller would default to a 4-byte BOOL and
    /// misalign the fields that follow.
    /// </summary>
    [MarshalAs(UnmanagedType.I1)]
    internal bool translate;

    [MarshalAs(UnmanagedType.I1)]
    internal bool no_context; // do not use past transcription (if any) as initial prompt for the decoder

    [MarshalAs(UnmanagedType.I1)]
    internal bool no_timestamps;    // do not generate timestamps
    [MarshalAs(UnmanagedType.I1)]
    internal bool single_segment; // force single segment output (useful for streaming)

    [MarshalAs(UnmanagedType.I1)]
    internal bool print_special; // print special tokens (e.g. <SOT>, <EOT>, <BEG>, etc.)

    [MarshalAs(UnmanagedType.I1)]
    internal bool print_progress; // print progress information

    [MarshalAs(UnmanagedType.I1)]
    internal bool print_realtime; // print results from within whisper.cpp (avoid it, use callback instead)

    [MarshalAs(UnmanagedType.I1)]
    internal bool print_timestamps; // print timestamps for each text segment when printing realtime

    // [EXPERIMENTAL] token-level timestamps
    [MarshalAs(UnmanagedType.I1)]
    internal bool token_timestamps; // enable token-level timestamps

    internal float thold_pt; // timestamp token probability threshold (~0.01)
    internal float thold_ptsum; // timestamp token sum probability threshold (~0.01)

    internal int max_len; // max segment length in characters
    [MarshalAs(UnmanagedType.I1)]
    internal bool split_on_word; // split on word rather than on token (when used with max_len)
    internal int max_tokens; // max tokens per segment (0 = no limit)

    // [EXPERIMENTAL] speed-up techniques
    [MarshalAs(UnmanagedType.I1)]
    internal bool debug_mode; // enable debug mode (eg. dump log_mel)
    internal int audio_ctx; // overwrite the audio context size (0 = use default)

    // [EXPERIMENTAL] [TDRZ] tinydiarize
    [MarshalAs(UnmanagedType.I1)]
    internal bool tdrz_enable; // enable tinydiarize speaker turn detection

    // A regular expression that matches tokens to suppress
#pragma warning disable CA1805
    [MarshalAs(UnmanagedType.LPStr)]
    internal string suppress_regex;

#pragma warning restore CA1805

    // tokens to provide to the whisper decoder as initial prompt
    // these are prepended to any existing text context from a previous call
        [MarshalAs(UnmanagedType.LPStr)]
        internal string initial_prompt;
    [MarshalAs(UnmanagedType.I1)]
    internal bool carry_initial_prompt; // keep the initial prompt in front of every decoding window
    internal IntPtr prompt_tokens; // use whisper_tokenize() to convert text to tokens (const whisper_token *)
    internal int prompt_n_tokens; // number of tokens in prompt_tokens

    // for auto-detection, set to nullptr, "" or "auto"
        [MarshalAs(UnmanagedType.LPStr)]
        internal string language;
    [MarshalAs(UnmanagedType.I1)]
    internal bool detect_language;

    // common decoding parameters
    [MarshalAs(UnmanagedType.I1)]
    internal bool suppress_blank; // ref: https://github.com/openai/whisper/blob/f82bc59f5ea234d4b97fb2860842ed38519f7e65/whisper/decoding.py#L89

    [MarshalAs(UnmanagedType.I1)]
    internal bool suppress_non_speech_tokens; // ref: https://github.com/openai/whisper/blob/7858aa9c08d98f75575035ecd6481f462d66ca27/whisper/tokenizer.py#L224-L253

    internal float temperature; // initial decoding temperature, ref: https://ai.stackexchange.com/a/32478
    internal float max_initial_ts; // ref: https://github.com/openai/whisper/blob/f82bc59f5ea234d4b97fb2860842ed38519f7e65/whisper/decoding.py#L97
    internal float length_penalty; // ref: https://github.com/openai/whisper/blob/f82bc59f5ea234d4b97fb2860842ed38519f7e65/whisper/transcribe.py#L267

    // fallback parameters
    // ref: https://github.com/openai/whisper/blob/f82bc59f5ea234d4b97fb2860842ed38519f7e65/whisper/transcribe.py#L274-L278
    internal float temperature_inc;
    internal float entropy_thold; // similar to OpenAI's "compression_ratio_threshold"
    internal float logprob_thold;
    internal float no_speech_thold;

    /// <summary>
    /// These are nested by value, not as pointers, so their size adds to the outer layout.
    /// </summary>
    internal GreedyParams greedy;
    internal BeamSearchParams beam_search;

    // called for every newly generated text segment
    internal IntPtr new_segment_callback;
    /// <summary>
    /// Each user_data pointer is handed back unchanged to its callback.
    /// </summary>
    internal IntPtr new_segment_callback_user_data;

    internal IntPtr progress_callback;
    internal IntPtr progress_callback_user_data;

    // called each time before the encoder starts
    internal IntPtr encoder_begin_callback;
    internal IntPtr encoder_begin_callback_user_data;

    internal IntPtr abort_callback;
    internal IntPtr abort_callback_user_data;

    internal IntPtr logits_filter_callback;
    internal IntPtr logits_filter_callback_user_data;

    internal IntPtr grammar_rules;
    /// <summary>
    /// n_grammar_rules and i_start_rule are size_t natively, hence nuint.
    /// </summary>
    internal nuint n_grammar_rules;
    internal nuint i_start_rule;
    internal float grammar_penalty;

    // voice activity detection
    [MarshalAs(UnmanagedType.I1)]
    internal bool vad;
    internal IntPtr vad_model_path; // const char *
    internal WhisperVadParams vad_params;
}

/// <summary>
/// <c>struct whisper_vad_params</c>
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct WhisperVadParams
{
    internal float threshold;
    internal int min_speech_duration_ms;
    internal int min_silence_duration_ms;
    internal float max_speech_duration_s;
    internal int speech_pad_ms;
    internal float samples_overlap;
}

/// <summary>
/// <c>struct whisper_context_params</c>
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct WhisperContextParams
{
    [MarshalAs(UnmanagedType.I1)]
    internal bool use_gpu;
    [MarshalAs(UnmanagedType.I1)]
    internal bool flash_attn;
    internal int gpu_device; // CUDA device

    // [EXPERIMENTAL] token-level timestamps with DTW
    [MarshalAs(UnmanagedType.I1)]
    internal bool dtw_token_timestamps;
    internal WhisperAlignmentHeadsPreset dtw_aheads_preset;
    internal int dtw_n_top;
    internal WhisperAheads dtw_aheads;
    internal nuint dtw_mem_size; // size_t

    /// <summary>
    /// Copies whisper's defaults and frees the native block they came in.
    /// </summary>
    internal static WhisperContextParams GetDefault()
    {
        var paramsPtr = Whisper.whisper_context_default_params_by_ref();
        try
        {
            return Marshal.PtrToStructure<WhisperContextParams>(paramsPtr);
        }
        finally
        {
            Whisper.whisper_free_context_params(paramsPtr);
        }
    }
}

[StructLayout(LayoutKind.Sequential)]
internal struct GreedyParams
{
    internal int best_of; // ref: https://github.com/openai/whisper/blob/f82bc59f5ea234d4b97fb2860842ed38519f7e65/whisper/transcribe.py#L264
}

[StructLayout(LayoutKind.Sequential)]
internal struct BeamSearchParams
{
    internal int beam_size; // ref: https://github.com/openai/whisper/blob/f82bc59f5ea234d4b97fb2860842ed38519f7e65/whisper/transcribe.py#L265
    internal float patience;
}

/// <summary>
/// <c>WHISPER_AHEADS_*</c>
/// </summary>
internal enum WhisperAlignmentHeadsPreset
{
    None,
    NTopMost,
    Custom,
    TinyEn,
    Tiny,
    BaseEn,
    Base,
    SmallEn,
    Small,
    MediumEn,
    Medium,
    LargeV1,
    LargeV2,
    LargeV3,
}

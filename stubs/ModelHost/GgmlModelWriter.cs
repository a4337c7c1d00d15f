// Stand-in for the whisper model host (part of stubs/ModelHost): no trained whisper weights can be
// had here, so this writes a model of random weights in whisper.cpp's ggml format. It loads and
// transcribes like a real one; what it transcribes is noise.
namespace ModelHost;

/// <summary>
/// Writes a small multilingual whisper model (4 layers, 16 wide) with random weights.
/// </summary>
public static class GgmlModelWriter
{
    private const uint Magic = 0x67676d6c;
    private const int VocabularySize = 51865;
    private const int AudioContext = 1500;
    private const int TextContext = 448;
    private const int State = 16;
    private const int Heads = 2;
    private const int Layers = 4;
    private const int Mels = 80;
    private const int FftBins = 201;
    private const int TextTokens = 50257;

    /// <param name="seed">Seed of the random weights.</param>
    /// <param name="tokenFormat">The text of token i, with {0} for i; what a transcription is made of.</param>
    public static byte[] Create(int seed = 1, string tokenFormat = " w{0}")
    {
        using var memory = new MemoryStream();
        Write(memory, seed, tokenFormat);
        return memory.ToArray();
    }

    private static void Write(Stream output, int seed, string tokenFormat)
    {
        var random = new Random(seed);
        using var writer = new BinaryWriter(output, System.Text.Encoding.UTF8, leaveOpen: true);
        writer.Write(Magic);
        foreach (var value in new[] { VocabularySize, AudioContext, State, Heads, Layers, TextContext, State, Heads, Layers, Mels, 1 })
        {
            writer.Write(value);
        }

        writer.Write(Mels);
        writer.Write(FftBins);
        for (var i = 0; i < Mels * FftBins; i++)
        {
            writer.Write(random.NextSingle() * 0.01f);
        }

        // Decoding looks up " ", " -" and " '"; the other tokens only have to be distinct.
        writer.Write(TextTokens);
        for (var i = 0; i < TextTokens; i++)
        {
            var token = System.Text.Encoding.UTF8.GetBytes(i switch { 0 => " ", 1 => " -", 2 => " '", _ => string.Format(tokenFormat, i) });
            writer.Write((uint)token.Length);
            writer.Write(token);
        }

        foreach (var (name, dims) in Tensors())
        {
            var isMatrix = name.EndsWith(".weight") && dims.Length >= 2;
            writer.Write(dims.Length);
            writer.Write(name.Length);
            writer.Write(isMatrix ? 1 : 0);
            foreach (var dim in dims)
            {
                writer.Write(dim);
            }
            writer.Write(System.Text.Encoding.ASCII.GetBytes(name));

            var count = dims.Aggregate(1, (product, dim) => product * dim);
            for (var i = 0; i < count; i++)
            {
                var value = (random.NextSingle() - 0.5f) * 0.2f;
                if (isMatrix)
                {
                    writer.Write((Half)value);
                }
                else
                {
                    writer.Write(value);
                }
            }
        }
    }

    /// <summary>
    /// Every tensor whisper.cpp asks for, with its dimensions in ggml order.
    /// </summary>
    private static IEnumerable<(string Name, int[] Dims)> Tensors()
    {
        const int a = State;
        yield return ("encoder.positional_embedding", [a, AudioContext]);
        yield return ("encoder.conv1.weight", [3, Mels, a]);
        yield return ("encoder.conv1.bias", [1, a]);
        yield return ("encoder.conv2.weight", [3, a, a]);
        yield return ("encoder.conv2.bias", [1, a]);
        yield return ("encoder.ln_post.weight", [a]);
        yield return ("encoder.ln_post.bias", [a]);
        for (var i = 0; i < Layers; i++)
        {
            foreach (var tensor in Block($"encoder.blocks.{i}.", a, crossAttention: false))
            {
                yield return tensor;
            }
        }

        yield return ("decoder.positional_embedding", [a, TextContext]);
        yield return ("decoder.token_embedding.weight", [a, VocabularySize]);
        yield return ("decoder.ln.weight", [a]);
        yield return ("decoder.ln.bias", [a]);
        for (var i = 0; i < Layers; i++)
        {
            foreach (var tensor in Block($"decoder.blocks.{i}.", a, crossAttention: true))
            {
                yield return tensor;
            }
        }
    }

    private static IEnumerable<(string Name, int[] Dims)> Block(string prefix, int n, bool crossAttention)
    {
        yield return (prefix + "mlp_ln.weight", [n]);
        yield return (prefix + "mlp_ln.bias", [n]);
        yield return (prefix + "mlp.0.weight", [n, 4 * n]);
        yield return (prefix + "mlp.0.bias", [4 * n]);
        yield return (prefix + "mlp.2.weight", [4 * n, n]);
        yield return (prefix + "mlp.2.bias", [n]);
        foreach (var attention in crossAttention ? new[] { "attn", "cross_attn" } : ["attn"])
        {
            yield return (prefix + attention + "_ln.weight", [n]);
            yield return (prefix + attention + "_ln.bias", [n]);
            yield return (prefix + attention + ".query.weight", [n, n]);
            yield return (prefix + attention + ".query.bias", [n]);
            yield return (prefix + attention + ".key.weight", [n, n]);
            yield return (prefix + attention + ".value.weight", [n, n]);
            yield return (prefix + attention + ".value.bias", [n]);
            yield return (prefix + attention + ".out.weight", [n, n]);
            yield return (prefix + attention + ".out.bias", [n]);
        }
    }
}

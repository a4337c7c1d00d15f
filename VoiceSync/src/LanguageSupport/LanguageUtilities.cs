/*
 * Normalises language keys through CultureInfo. ConvertKey turns any three character key into the
 * two letter ISO name of the culture it names and leaves other keys unchanged. LanguageProbability
 * runs every key-based lookup, add and removal through it, so the three and two letter forms of a
 * language share one entry.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace VoiceSync.LanguageSupport;

public static class LanguageUtilities
{
    /// <summary>
    /// CultureInfo throws CultureNotFoundException for a name it does not recognise.
    /// </summary>
    public static string ConvertToTwoLetterIsoLanguageName(this string languageName)
    {
        return new CultureInfo(languageName).TwoLetterISOLanguageName;
    }

    public static string ConvertToThreeLetterIsoLanguageName(this string languageName)
    {
        return new CultureInfo(languageName).ThreeLetterISOLanguageName;
    }

    internal static string ConvertKey(this string key)
    {
        // Only the length decides: "en" and "en-US" pass through unchanged, while a three
        // character key must be a valid culture name or the conversion throws.
        return key.Length != 3 ? key : key.ConvertToTwoLetterIsoLanguageName();
    }
}

/// <summary>
/// Maps a language key to a value by wrapping a plain Dictionary. Keys are stored in converted
/// form, so Keys, CopyTo and enumeration return two letter names wherever a three letter key was
/// given.
/// </summary>
public class LanguageProbability<T> : IDictionary<string, T>
{
    private readonly IDictionary<string, T> dictionary = new Dictionary<string, T>();

    #region IEnumerable interface

    public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
    {
        return dictionary.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Add(KeyValuePair<string, T> item)
    {
        dictionary.Add(item.Key.ConvertKey(), item.Value);
    }

    public void Clear()
    {
        dictionary.Clear();
    }

    public bool Contains(KeyValuePair<string, T> item)
    {
        return dictionary.ContainsKey(item.Key.ConvertKey());
    }

    public void CopyTo(KeyValuePair<string, T>[] array, int arrayIndex)
    {
        dictionary.CopyTo(array, arrayIndex);
    }

    public bool Remove(KeyValuePair<string, T> item)
    {
        return dictionary.Remove(item.Key.ConvertKey());
    }

    public int Count => dictionary.Count;

    public bool IsReadOnly => dictionary.IsReadOnly;

    #endregion


    #region IDictionary interface

    public void Add(string key, T value)
    {
        this.dictionary.Add(key.ConvertKey(), value);
    }

    public bool ContainsKey(string key)
    {
        return this.dictionary.ContainsKey(key.ConvertKey());
    }

    public bool Remove(string key)
    {
        return this.dictionary.Remove(key.ConvertKey());
    }

    public bool TryGetValue(string key, [MaybeNullWhen(false)] out T value)
    {
        return this.dictionary.TryGetValue(key.ConvertKey(), out value);
    }

    public T this[string key]
    {
        get => this.dictionary[key.ConvertKey()];
        // Setting through the indexer adds or overwrites, unlike Add, which throws when the
        // converted key already exists.
        set => this.dictionary[key.ConvertKey()] = value;
    }

    public ICollection<string> Keys => this.dictionary.Keys;

    public ICollection<T> Values => this.dictionary.Values;

    #endregion
}

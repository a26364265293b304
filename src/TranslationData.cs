/*
 * Reads the embedded translation file into entries grouped by table name. Each entry can then
 * check whether the game's current English text is still the text it was translated from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LegionRussian;

internal sealed class TranslationEntry
{
    internal long KeyId;
    internal string SourceHash;
    internal string Text;

    /// <summary>
    /// Hashes the text as UTF-8 with SHA-256 and writes it as hex without dashes. The comparison
    /// ignores case, and null counts as empty text.
    /// </summary>
    internal bool Matches(string source)
    {
        using (var sha = SHA256.Create())
        {
            var hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(source ?? ""))).Replace("-", "");
            return string.Equals(hash, SourceHash, StringComparison.OrdinalIgnoreCase);
        }
    }
}

internal static class TranslationData
{
    internal static Dictionary<string, List<TranslationEntry>> Read(Stream stream)
    {
        var result = new Dictionary<string, List<TranslationEntry>>(StringComparer.Ordinal);
        var identifiers = new HashSet<string>(StringComparer.Ordinal);
        // Layout: a header string, an Int32 count from 1 to 10000, then for each record a table
        // name, an Int64 key id, a hash string and the text. Strings are length-prefixed, as
        // BinaryReader reads them.
        using (var reader = new BinaryReader(stream, Encoding.UTF8))
        {
            if (reader.ReadString() != "LEGION_RU_1")
            {
                throw new InvalidDataException("Неверный формат перевода.");
            }
            var count = reader.ReadInt32();
            if (count <= 0 || count > 10000)
            {
                throw new InvalidDataException("Неверное число строк.");
            }
            for (var index = 0; index < count; index++)
            {
                var table = reader.ReadString();
                var entry = new TranslationEntry {KeyId = reader.ReadInt64(), SourceHash = reader.ReadString(), Text = reader.ReadString()};
                // Each record needs a table name, a positive key id, a 64-character hash and
                // non-empty text. A repeated table and key pair also rejects the whole file.
                if (string.IsNullOrEmpty(table) || entry.KeyId <= 0 || entry.SourceHash.Length != 64 || string.IsNullOrEmpty(entry.Text)
                    || !identifiers.Add(table + "/" + entry.KeyId))
                {
                    throw new InvalidDataException("Повреждена строка перевода.");
                }
                if (!result.TryGetValue(table, out var entries))
                {
                    entries = new List<TranslationEntry>();
                    result.Add(table, entries);
                }
                entries.Add(entry);
            }
            // Bytes left after the last record make reading fail.
            if (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                throw new InvalidDataException("Лишние данные в переводе.");
            }
        }
        return result;
    }
}

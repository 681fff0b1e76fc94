/*
 * Maps integer keys to strings read from an embedded resource. The whole table is loaded once, by
 * the nested class's static constructor, on the first GetString call.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class ResourceStrings
{
    private delegate string StringDecoder(int key);

    public static string GetString(int key)
    {
        return StringTable.Instance.Lookup(key);
    }

    /// <summary>
    /// XORs each character of a fixed literal with 120 and the key, walking from the end;
    /// StringTable calls it with key -8 to get the resource name.
    /// </summary>
    public static string DecodeString(int key)
    {
        char[] chars = "".ToCharArray();
        int index = chars.Length;
        while (--index >= 0)
        {
            chars[index] = (char)(chars[index] ^ 120 ^ key);
        }

        return new string(chars);
    }

    private sealed class StringTable
    {
        private static readonly StringDecoder decoder;

        public static readonly StringTable Instance;

        private Dictionary<int, string> strings;

        static StringTable()
        {
            decoder = new StringDecoder(DecodeString);
            Instance = new StringTable();
        }

        private StringTable()
        {
            Stream stream = ResourceStreamFilter.Apply(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(-8)));
            strings = new Dictionary<int, string>();
            BinaryReader reader = new BinaryReader(stream);
            long length = stream.Length;
            // Reads length-prefixed strings until the end of the stream, which must report Length
            // and Position. Each key comes from the position just before the read: the string at
            // position 0 gets (0 + 93) ^ 21091 = 21054. Positions only grow, so Add never meets a
            // duplicate key.
            while (stream.Position < length)
            {
                strings.Add(((int)stream.Position + 93) ^ 21091, reader.ReadString());
            }
        }

        /// <summary>
        /// An unknown key throws KeyNotFoundException instead of returning null.
        /// </summary>
        public string Lookup(int key)
        {
            return strings[key];
        }
    }
}

/*
 * Finds the path of the active document in a matching process by late-bound COM calls and reports
 * it as a DocumentInfo, caching the result until the window title changes. The service
 * configurator registers the retriever as a singleton, so its cache and error flag live as long as
 * the container does. Strings and integer constants come from StringTable and ResourceValues,
 * whose singleton stores read a whole embedded resource the first time any value is requested.
 * ResourceValues can also rebuild typed arrays from byte buffers.
 */
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.Acrobat
{
    public class AcrobatPluginServiceConfigurator : IServiceConfigurator
    {
        /// <summary>
        /// A singleton registration means one retriever instance, and so one cache, serves every
        /// lookup.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, AcrobatRetreiver>();
        }
    }

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.WindowTitle)]
    public class AcrobatRetreiver : DocumentRetreiverBase
    {
        /// <summary>
        /// Once true, GetDocumentInfo returns null for every later call without touching COM again.
        /// </summary>
        private bool _isErrorOccured = false;
        /// <summary>
        /// Title from the previous call; an equal title means _cachedInfo is reused as is.
        /// </summary>
        private string _windowTitle;
        /// <summary>
        /// Can hold null after a failed or pathless lookup, and that null is returned again while
        /// the title stays the same.
        /// </summary>
        private DocumentInfo _cachedInfo;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            // The comparison mode is an int from the value table cast to StringComparison.
            return string.Equals(application.ProcessName, StringTable.GetString(28858), (StringComparison)ResourceValues.GetInt(2));
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            if (!_isErrorOccured)
            {
                // On the first call both titles may be null, which counts as a match and returns
                // null without a lookup.
                if (_windowTitle == application.WindowTitle)
                {
                    return _cachedInfo;
                }
                else
                {
                    _cachedInfo = this.GetInfo();
                }
                // The title is stored even when GetInfo returned null, so a failing title is not
                // retried until it changes.
                _windowTitle = application.WindowTitle;
                return _cachedInfo;
            }
            return null;
        }

        private DocumentInfo GetInfo()
        {
            // Declared outside the try so the finally can release whichever references were
            // actually obtained.
            object AcroExch = null, pApp = null, pAVDoc = null, pAVDoc2 = null;
            try
            {
                // An unregistered ProgID makes GetTypeFromProgID return null, and CreateInstance
                // then throws ArgumentNullException, which the catch below logs.
                AcroExch = Activator.CreateInstance(Type.GetTypeFromProgID(StringTable.GetString(28866)));
                // Each Invoke steps one level down the COM object chain, passing each result on as
                // the next target.
                pApp = Invoke(AcroExch, StringTable.GetString(28907), (BindingFlags)ResourceValues.GetInt(3), null);
                pAVDoc = Invoke(pApp, StringTable.GetString(28885), (BindingFlags)ResourceValues.GetInt(3), null);
                pAVDoc2 = Invoke(pAVDoc, StringTable.GetString(28892), (BindingFlags)ResourceValues.GetInt(3), null);
                // Different binding flags from the other steps; this result is read as the
                // document path and is not released.
                object pPath = Invoke(pAVDoc2, StringTable.GetString(28896), (BindingFlags)ResourceValues.GetInt(4), null);
                if (pPath != null)
                {
                    string fullPath = pPath.ToString();
                    // For a matching prefix, the path is rebuilt from a Substring whose start and
                    // length are both table value 0, a replacement string, and the rest from index
                    // table value 5 onward.
                    if (fullPath.StartsWith(StringTable.GetString(28926))) fullPath = fullPath.Substring(ResourceValues.GetInt(0), ResourceValues.GetInt(0)) + StringTable.GetString(28924) + fullPath.Substring(ResourceValues.GetInt(5));
                    // Every occurrence of one character is swapped for another, both taken as ints
                    // from the value table.
                    fullPath = fullPath.Replace((char)ResourceValues.GetInt(6), (char)ResourceValues.GetInt(7));
                    return new DocumentInfo
                    {
                        DocumentGroupName = Path.GetFileName(fullPath),
                        DocumentName = fullPath,
                        DocumentType = StringTable.GetString(28922)
                    };
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                // The flag follows table value 0; when that value is non-zero, every later lookup
                // is skipped.
                _isErrorOccured = ResourceValues.GetInt(0) != 0;
            }
            finally
            {
                // Released in reverse order of creation; this runs after success, a null path or
                // an exception.
                if (pAVDoc2 != null)
                {
                    Marshal.ReleaseComObject(pAVDoc2);
                }
                if (pAVDoc != null)
                {
                    Marshal.ReleaseComObject(pAVDoc);
                }
                if (pApp != null)
                {
                    Marshal.ReleaseComObject(pApp);
                }
                if (AcroExch != null)
                {
                    Marshal.ReleaseComObject(AcroExch);
                }
            }
            // Reached only when the path was null or an exception was caught.
            return null;
        }

        private static object Invoke(object target, string name, BindingFlags flags, params object[] args)
        {
            // A null target throws NullReferenceException here, which GetInfo's catch handles like
            // any COM failure.
            return target.GetType().InvokeMember(name, flags, null, target, args);
        }
    }
}

internal sealed class StringTable
{
    /// <summary>
    /// The first call builds StringStore; an id with no entry throws KeyNotFoundException.
    /// </summary>
    public static string GetString(int m)
    {
        return StringStore.Instance.Lookup(m);
    }

    /// <summary>
    /// XORing with both 116 and m is its own inverse, so applying it twice with the same m gives
    /// back the input.
    /// </summary>
    public static string Decode(int m)
    {
        return new string("".ToCharArray()
                        .Select(c => (char)(c ^ 116 ^ m)).ToArray());
    }

    private sealed class StringStore
    {
        private static readonly StringDecoder Decoder = Decode;
        public static readonly StringStore Instance = new StringStore();

        private StringStore()
        {
            // The resource name comes from Decode(0), and the stream passes through
            // ResourceStreamFilter before being read.
            Stream stream = ResourceStreamFilter.Apply(Assembly.GetExecutingAssembly().GetManifestResourceStream(Decoder.Invoke(0)));
            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            BinaryReader br = new BinaryReader(stream);
            long length = stream.Length;
            while (stream.Position < length)
            {
                // The key is computed from the entry's offset before the read; an entry at offset
                // 0 gets (0 + 48) ^ 28807 = 28855. Offsets are distinct, so keys never collide.
                dictionary.Add(((int)stream.Position + 48) ^ 28807, br.ReadString());
            }
            strings = dictionary;
        }

        private Dictionary<int, string> strings;

        public string Lookup(int m)
        {
            return strings[m];
        }
    }

    private delegate string StringDecoder(int m);
}

internal class ResourceValues
{
    /// <summary>
    /// An index past the end throws IndexOutOfRangeException; a section whose count was not
    /// positive leaves its array null.
    /// </summary>
    public static int GetInt(int m)
    {
        return ValueCache.Instance.Ints[m];
    }

    public static long GetLong(int m)
    {
        return ValueCache.Instance.Longs[m];
    }

    public static float GetFloat(int m)
    {
        return ValueCache.Instance.Floats[m];
    }

    public static double GetDouble(int m)
    {
        return ValueCache.Instance.Doubles[m];
    }

    public static string GetLabel()
    {
        // Each character of the literal is XORed with 138 to give the resource name.
        return new string("ÇÇÒÿä".ToCharArray()
                        .Select(c => (char)(c ^ 138)).ToArray());
    }

    public static Array LoadArray(byte[] e)
    {
        // The filtered stream is disposed after ReadObject, and so is the MemoryStream it wraps if
        // the filter passes disposal through.
        using (Stream memory = ResourceStreamFilter.Apply(new MemoryStream(e)))
        {
            return ValueCache.ReadObject(memory);
        }
    }

    private sealed class ValueCache
    {
        private static readonly ResourceNameProvider NameProvider = GetLabel;
        public static readonly ValueCache Instance = new ValueCache();
        internal int[] Ints;
        internal long[] Longs;
        internal float[] Floats;
        internal double[] Doubles;

        private ValueCache()
        {
            // Reads all four arrays once in the constructor; later GetInt and similar calls only
            // index them.
            Stream stream = ResourceStreamFilter.Apply(Assembly.GetExecutingAssembly().GetManifestResourceStream(NameProvider.Invoke()));
            this.Load(stream);
        }

        /// <summary>
        /// Each section holds an XORed count and then its elements, filled from the last index
        /// down; a count of 3 fills indices 2, 1, 0. Ints and longs are XORed and floats and
        /// doubles read raw; each while loop runs once because of its break.
        /// </summary>
        private void Load(Stream stream)
        {
            int i;
            BinaryReader br = new BinaryReader(stream);
            { i = br.ReadInt32() ^ 1544318537; if (i > 0) { Ints = new int[i]; while ((i = i - 1) >= 0) Ints[i] = br.ReadInt32() ^ 205816247; } }
            { i = br.ReadInt32() ^ 405231111; while (i > 0) { Longs = new long[i]; while ((i = i - 1) >= 0) Longs[i] = br.ReadInt64() ^ 1123250530L; break; } }
            { i = br.ReadInt32() ^ 1931744902; while (i > 0) { Floats = new float[i]; while ((i = i - 1) >= 0) Floats[i] = br.ReadSingle(); break; } }
            { i = br.ReadInt32() ^ 1954809915; while (i > 0) { Doubles = new double[i]; while ((i = i - 1) >= 0) Doubles[i] = br.ReadDouble(); break; } }
        }

        /// <summary>
        /// The layout is an XORed element count, an assembly-qualified or resolvable type name,
        /// then a flag byte choosing how the elements are read.
        /// </summary>
        internal static Array ReadObject(Stream stream)
        {
            Array converted;
            int length;
            byte flag;
            string type;
            byte[] values;
            BinaryReader br;
            br = new BinaryReader(stream);
            length = br.ReadInt32() ^ 515357743;
            type = br.ReadString();
            flag = br.ReadByte();
            if (flag == 1)
            {
                values = new byte[length];
                br.Read(values, 0, length);
                return values;
            }
            if (flag == 2)
            {
                // BinaryReader defaults to UTF-8, so length counts characters, not bytes.
                return br.ReadChars(length);
            }
            // Passing true makes GetType throw instead of returning null when the name cannot be
            // resolved.
            converted = Array.CreateInstance(Type.GetType(type, true), length);

            FillArray(flag, converted, length, br);

            return converted;
        }

        /// <summary>
        /// Each flag fixes one BinaryReader read, and SetValue throws if the boxed value does not
        /// match the element type. An unknown flag throws only when length is above zero.
        /// </summary>
        private static void FillArray(byte flag, Array converted, int length, BinaryReader br)
        {
            int j = 0;
            while (j < length)
            {
                object value;
                switch (flag)
                {
                    case 3:
                        value = br.ReadBoolean();
                        break;

                    case 4:
                        value = br.ReadDouble();
                        break;

                    case 5:
                        value = br.ReadInt16();
                        break;

                    case 6:
                        value = br.ReadInt32();
                        break;

                    case 7:
                        value = br.ReadInt64();
                        break;

                    case 8:
                        value = br.ReadSByte();
                        break;

                    case 9:
                        value = br.ReadSingle();
                        break;

                    case 10:
                        value = br.ReadUInt16();
                        break;

                    case 11:
                        value = br.ReadUInt32();
                        break;

                    case 12:
                        value = br.ReadUInt64();
                        break;

                    case 13:
                        value = br.ReadDecimal();
                        break;

                    default:
                        throw new InvalidOperationException();
                }
                converted.SetValue(value, j);
                j += 1;
            }
        }
    }

    private delegate string ResourceNameProvider();
}

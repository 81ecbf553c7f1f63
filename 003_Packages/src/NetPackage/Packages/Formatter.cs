/*
 * Turns IPackage values into byte arrays and back by reflection: Initialize scans the executing
 * assembly for IPackage types, gives each a byte index in discovery order and precomputes its
 * payload size. Serialize writes that index as the first byte, then each public property in
 * GetProperties order through the per-type writer table; Deserialize reads the index, checks the
 * length, and fills a new instance in the same property order. Initialize must run before either
 * call, and both ends must share the same assembly so indices and property order agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace NetPackage
{
    public class Formatter
    {
        /// <summary>
        /// Index-to-type map used by Deserialize; packageDictionary below is its inverse, used by
        /// Serialize.
        /// </summary>
        private static Dictionary<byte, Type> indexDictionary = new Dictionary<byte, Type>();
        private static Dictionary<Type, byte> packageDictionary = new Dictionary<Type, byte>();
        private static Dictionary<Type, byte> sizeDictionary = new Dictionary<Type, byte>();
        /// <summary>
        /// Only these property types can be encoded; a property of any other type makes the
        /// dictionary lookup throw.
        /// </summary>
        private static Dictionary<Type, Action<BinaryWriter, object>> serializer = new Dictionary<Type, Action<BinaryWriter, object>>()
        {
            { typeof(short), (writer, value) => writer.Write((short)value)},
            { typeof(int),   (writer, value) => writer.Write((int)value)},
            { typeof(byte),  (writer, value) => writer.Write((byte)value)},
            { typeof(bool),  (writer, value) => writer.Write((bool)value)},
            { typeof(float), (writer, value) => writer.Write((float)value)},
            { typeof(sbyte), (writer, value) => writer.Write((sbyte)value)},
            { typeof(ulong), (writer, value) => writer.Write((ulong)value)}
        };

        private static Dictionary<Type, Func<BinaryReader, object>> deserilizer = new Dictionary<Type, Func<BinaryReader, object>>()
        {
            { typeof(short), reader => reader.ReadInt16()},
            { typeof(int),   reader => reader.ReadInt32()},
            { typeof(byte),  reader => reader.ReadByte()},
            { typeof(bool),  reader => reader.ReadBoolean()},
            { typeof(float), reader => reader.ReadSingle()},
            { typeof(sbyte), reader => reader.ReadSByte()},
            { typeof(ulong), reader => reader.ReadUInt64()}
        };
        public static void Initialize()
        {
            byte Index = 0;
            Type[] all = GetTypesAssignableTo(Assembly.GetExecutingAssembly(), typeof(IPackage));
            foreach (var type in all)
            {
                // Dictionary.Add throws on an existing key, so a second Initialize call fails.
                indexDictionary.Add(Index, type);
                packageDictionary.Add(type, Index);
                // Bool is special-cased because Marshal.SizeOf reports 4 for it while BinaryWriter
                // writes 1; for example AmmoState sums 1 + 8 = 9.
                byte typeSize = 0;
                foreach (var property in type.GetProperties())
                {
                    typeSize += (byte)(property.PropertyType == typeof(bool) ? sizeof(bool) : Marshal.SizeOf(property.PropertyType));
                }

                sizeDictionary.Add(type, typeSize);
                Index++;
            }
        }
        private static Type[] GetTypesAssignableTo(Assembly assembly, Type type)
        {
            return assembly.GetTypes().Where(item => type.IsAssignableFrom(item)).ToArray();
        }
        public static byte[] Serialize(IPackage value)
        {
            // One extra byte holds the type index: ActivateSmash gives 3 + 1 = 4 bytes.
            byte[] buffer = new byte[sizeDictionary[value.GetType()] + 1];
            buffer[0] = packageDictionary[value.GetType()];
            // The stream wraps the buffer from offset 1 with fixed capacity, so writes land after
            // the index byte.
            using (MemoryStream stream = new MemoryStream(buffer, 1, buffer.Length - 1))
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                PropertyInfo[] properties = value.GetType().GetProperties();
                foreach (var property in properties)
                {
                    object data = property.GetValue(value);
                    serializer[property.PropertyType]?.Invoke(writer, data);
                }
            }
            return buffer;
        }
        public static IPackage Deserialize(byte[] data)
        {
            // Null is returned for empty input, an unknown index or a payload shorter than the
            // stored size; trailing extra bytes are ignored.
            if (data == null || data.Length < 1)
                return null;

            Type packageType;
            if (!indexDictionary.TryGetValue(data[0], out packageType))
                return null;

            byte expectedSize;
            if (!sizeDictionary.TryGetValue(packageType, out expectedSize) || data.Length - 1 < expectedSize)
                return null;

            // CreateInstance boxes the struct; SetValue then changes that box, which is what the
            // caller receives.
            IPackage package = (IPackage)Activator.CreateInstance(packageType);

            using (MemoryStream stream = new MemoryStream(data, 1, data.Length - 1))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                PropertyInfo[] properties = package.GetType().GetProperties();
                foreach (var property in properties)
                {
                    property.SetValue(package, deserilizer[property.PropertyType]?.Invoke(reader));
                }
            }

            return package;
        }
    }
}

// Stand-in for Easy Save 2 (asset-store plugin): ES2Type (a user type's writer/reader, subclassed by the game's ES2_*
// classes), ES2Writer and ES2Reader (BinaryWriter/BinaryReader plus typed Write<T>/Read<T>), and ES2Internal.ES2TypeManager,
// which finds every ES2Type subclass in the loaded assemblies by reflection and (de)serializes values: primitives,
// string, enums, DateTime, TimeSpan, Vector2/3/4, Quaternion, Color, Color32, Rect, arrays, List<T>, Dictionary<K,V> of
// those, and the ES2Type-handled types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public abstract class ES2Type
{
    public Type type;
    public int key;

    protected ES2Type(Type type)
    {
        this.type = type;
    }

    public abstract void Write(object data, ES2Writer writer);

    public abstract object Read(ES2Reader reader);
}

public class ES2Writer
{
    public BinaryWriter writer;

    public ES2Writer(BinaryWriter writer)
    {
        this.writer = writer;
    }

    public void Write<T>(T param)
    {
        ES2Internal.ES2TypeManager.WriteValue(this, ES2Internal.ES2TypeManager.TypeOf(typeof(T), param), param);
    }
}

public class ES2Reader
{
    public BinaryReader reader;

    public ES2Reader(BinaryReader reader)
    {
        this.reader = reader;
    }

    public T Read<T>()
    {
        return (T)ES2Internal.ES2TypeManager.ReadValue(this, typeof(T));
    }
}

namespace ES2Internal
{
    public static class ES2TypeManager
    {
        static readonly Dictionary<Type, ES2Type> types = new Dictionary<Type, ES2Type>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        // The ES2Type for exactly this type, or null; scans assemblies loaded since the last look.
        public static ES2Type GetES2Type(Type t)
        {
            lock (types)
            {
                ES2Type found;
                if (types.TryGetValue(t, out found))
                {
                    return found;
                }
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (scanned.Add(asm))
                    {
                        Register(asm);
                    }
                }
                types.TryGetValue(t, out found);
                return found;
            }
        }

        static void Register(Assembly asm)
        {
            Type[] all;
            try
            {
                all = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                all = Array.FindAll(e.Types, x => x != null);
            }
            foreach (Type t in all)
            {
                if (!t.IsSubclassOf(typeof(ES2Type)) || t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }
                var es2Type = (ES2Type)Activator.CreateInstance(t);
                ES2Type other;
                if (es2Type.type == null)
                {
                    continue;
                }
                if (types.TryGetValue(es2Type.type, out other))
                {
                    // Two writers claim one type: keep the one named after it (ES2_<Type>), as the user-type list would.
                    Debug.LogWarning("ES2: " + t.Name + " and " + other.GetType().Name + " both claim type " + es2Type.type.Name);
                    if (other.GetType().Name == "ES2_" + es2Type.type.Name)
                    {
                        continue;
                    }
                }
                types[es2Type.type] = es2Type;
            }
        }

        internal static Type TypeOf(Type declared, object value)
        {
            return value != null && (declared == typeof(object) || declared.IsAbstract || declared.IsInterface) ? value.GetType() : declared;
        }

        public static void WriteValue(ES2Writer w, Type t, object v)
        {
            BinaryWriter b = w.writer;
            ES2Type custom = GetES2Type(t);
            if (custom != null)
            {
                custom.Write(v, w);
                return;
            }
            if (t.IsEnum)
            {
                b.Write(Convert.ToInt64(v));
                return;
            }
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: b.Write((bool)v); return;
                case TypeCode.Byte: b.Write((byte)v); return;
                case TypeCode.SByte: b.Write((sbyte)v); return;
                case TypeCode.Char: b.Write((char)v); return;
                case TypeCode.Int16: b.Write((short)v); return;
                case TypeCode.UInt16: b.Write((ushort)v); return;
                case TypeCode.Int32: b.Write((int)v); return;
                case TypeCode.UInt32: b.Write((uint)v); return;
                case TypeCode.Int64: b.Write((long)v); return;
                case TypeCode.UInt64: b.Write((ulong)v); return;
                case TypeCode.Single: b.Write((float)v); return;
                case TypeCode.Double: b.Write((double)v); return;
                case TypeCode.Decimal: b.Write((decimal)v); return;
                case TypeCode.DateTime: b.Write(((DateTime)v).ToBinary()); return;
                case TypeCode.String:
                    b.Write(v != null);
                    if (v != null)
                    {
                        b.Write((string)v);
                    }
                    return;
            }
            if (t == typeof(TimeSpan))
            {
                b.Write(((TimeSpan)v).Ticks);
            }
            else if (t == typeof(Vector2))
            {
                var x = (Vector2)v;
                Floats(b, x.x, x.y);
            }
            else if (t == typeof(Vector3))
            {
                var x = (Vector3)v;
                Floats(b, x.x, x.y, x.z);
            }
            else if (t == typeof(Vector4))
            {
                var x = (Vector4)v;
                Floats(b, x.x, x.y, x.z, x.w);
            }
            else if (t == typeof(Quaternion))
            {
                var x = (Quaternion)v;
                Floats(b, x.x, x.y, x.z, x.w);
            }
            else if (t == typeof(Color))
            {
                var x = (Color)v;
                Floats(b, x.r, x.g, x.b, x.a);
            }
            else if (t == typeof(Color32))
            {
                var x = (Color32)v;
                b.Write(new[] { x.r, x.g, x.b, x.a });
            }
            else if (t == typeof(Rect))
            {
                var x = (Rect)v;
                Floats(b, x.x, x.y, x.width, x.height);
            }
            else if (t.IsArray || IsGeneric(t, typeof(List<>)))
            {
                b.Write(v != null);
                if (v == null)
                {
                    return;
                }
                var list = (IList)v;
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                b.Write(list.Count);
                foreach (object item in list)
                {
                    WriteValue(w, element, item);
                }
            }
            else if (IsGeneric(t, typeof(Dictionary<,>)))
            {
                b.Write(v != null);
                if (v == null)
                {
                    return;
                }
                var dict = (IDictionary)v;
                Type[] kv = t.GetGenericArguments();
                b.Write(dict.Count);
                foreach (DictionaryEntry e in dict)
                {
                    WriteValue(w, kv[0], e.Key);
                    WriteValue(w, kv[1], e.Value);
                }
            }
            else
            {
                throw new NotSupportedException("ES2 does not support type " + t.FullName + " (no ES2Type for it)");
            }
        }

        public static object ReadValue(ES2Reader r, Type t)
        {
            BinaryReader b = r.reader;
            ES2Type custom = GetES2Type(t);
            if (custom != null)
            {
                return custom.Read(r);
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, b.ReadInt64());
            }
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return b.ReadBoolean();
                case TypeCode.Byte: return b.ReadByte();
                case TypeCode.SByte: return b.ReadSByte();
                case TypeCode.Char: return b.ReadChar();
                case TypeCode.Int16: return b.ReadInt16();
                case TypeCode.UInt16: return b.ReadUInt16();
                case TypeCode.Int32: return b.ReadInt32();
                case TypeCode.UInt32: return b.ReadUInt32();
                case TypeCode.Int64: return b.ReadInt64();
                case TypeCode.UInt64: return b.ReadUInt64();
                case TypeCode.Single: return b.ReadSingle();
                case TypeCode.Double: return b.ReadDouble();
                case TypeCode.Decimal: return b.ReadDecimal();
                case TypeCode.DateTime: return DateTime.FromBinary(b.ReadInt64());
                case TypeCode.String: return b.ReadBoolean() ? b.ReadString() : null;
            }
            if (t == typeof(TimeSpan))
            {
                return new TimeSpan(b.ReadInt64());
            }
            if (t == typeof(Vector2))
            {
                return new Vector2(b.ReadSingle(), b.ReadSingle());
            }
            if (t == typeof(Vector3))
            {
                return new Vector3(b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
            }
            if (t == typeof(Vector4))
            {
                return new Vector4(b.ReadSingle(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
            }
            if (t == typeof(Quaternion))
            {
                return new Quaternion(b.ReadSingle(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
            }
            if (t == typeof(Color))
            {
                return new Color(b.ReadSingle(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
            }
            if (t == typeof(Color32))
            {
                return new Color32(b.ReadByte(), b.ReadByte(), b.ReadByte(), b.ReadByte());
            }
            if (t == typeof(Rect))
            {
                return new Rect(b.ReadSingle(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle());
            }
            if (t.IsArray || IsGeneric(t, typeof(List<>)))
            {
                if (!b.ReadBoolean())
                {
                    return null;
                }
                int count = b.ReadInt32();
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList list = t.IsArray ? (IList)Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < count; i++)
                {
                    object item = ReadValue(r, element);
                    if (t.IsArray)
                    {
                        list[i] = item;
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
            if (IsGeneric(t, typeof(Dictionary<,>)))
            {
                if (!b.ReadBoolean())
                {
                    return null;
                }
                int count = b.ReadInt32();
                Type[] kv = t.GetGenericArguments();
                var dict = (IDictionary)Activator.CreateInstance(t);
                for (int i = 0; i < count; i++)
                {
                    object k = ReadValue(r, kv[0]);
                    dict[k] = ReadValue(r, kv[1]);
                }
                return dict;
            }
            throw new NotSupportedException("ES2 does not support type " + t.FullName + " (no ES2Type for it)");
        }

        static bool IsGeneric(Type t, Type definition)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == definition;
        }

        static void Floats(BinaryWriter b, params float[] values)
        {
            foreach (float f in values)
            {
                b.Write(f);
            }
        }
    }
}

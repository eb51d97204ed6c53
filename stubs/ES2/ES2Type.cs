// Stand-in for Easy Save 2 (asset-store plugin): ES2Type (a user type's writer/reader, subclassed by the game's ES2_*
// classes), ES2Writer and ES2Reader (BinaryWriter/BinaryReader plus typed Write<T>/Read<T>), and ES2Internal.ES2TypeManager,
// which (de)serializes the values the game saves: bool, int, DateTime, enums, and the types of the ES2Type subclasses
// found by reflection in the assembly of the type asked for.
using System;
using System.Collections.Generic;
using System.IO;

public abstract class ES2Type
{
    internal readonly Type type;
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
        ES2Internal.ES2TypeManager.WriteValue(this, typeof(T), param);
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

        static ES2Type Custom(Type t)
        {
            if (!types.ContainsKey(t))
            {
                foreach (Type x in t.Assembly.GetTypes())
                {
                    if (x.IsSubclassOf(typeof(ES2Type)) && !x.IsAbstract)
                    {
                        var es2Type = (ES2Type)Activator.CreateInstance(x);
                        types[es2Type.type] = es2Type;
                    }
                }
            }
            return types[t];
        }

        public static void WriteValue(ES2Writer w, Type t, object v)
        {
            BinaryWriter b = w.writer;
            // Only enums, bool, int and DateTime are written directly in this stub. Every other
            // type, string and float included, needs an ES2Type subclass, or the lookup in Custom
            // throws. Easy Save 2 has built-in support for those types.
            if (t.IsEnum)
            {
                b.Write(Convert.ToInt64(v));
            }
            else if (t == typeof(bool))
            {
                b.Write((bool)v);
            }
            else if (t == typeof(int))
            {
                b.Write((int)v);
            }
            else if (t == typeof(DateTime))
            {
                b.Write(((DateTime)v).ToBinary());
            }
            else
            {
                Custom(t).Write(v, w);
            }
        }

        public static object ReadValue(ES2Reader r, Type t)
        {
            BinaryReader b = r.reader;
            if (t.IsEnum)
            {
                return Enum.ToObject(t, b.ReadInt64());
            }
            if (t == typeof(bool))
            {
                return b.ReadBoolean();
            }
            if (t == typeof(int))
            {
                return b.ReadInt32();
            }
            if (t == typeof(DateTime))
            {
                return DateTime.FromBinary(b.ReadInt64());
            }
            return Custom(t).Read(r);
        }
    }
}

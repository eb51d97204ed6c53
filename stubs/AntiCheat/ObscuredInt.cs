// Stand-in for CodeStage.AntiCheat.ObscuredTypes.ObscuredInt (Anti-Cheat Toolkit, asset-store plugin): an int kept in
// memory xor-ed with a crypto key; converts implicitly to and from int, so it works wherever an int does.
// Loading from data: a plain JSON number sets it (the [JsonConverter] below, or `ObscuredInt v = (int)number;` through
// the implicit conversion). A new key never changes the value.
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredIntJsonConverter))]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>, IComparable<int>, IFormattable
    {
        static int cryptoKey = 444444;
        static readonly System.Random keys = new System.Random();

        [SerializeField] int currentCryptoKey;
        [SerializeField] int hiddenValue;

        ObscuredInt(int value)
        {
            currentCryptoKey = cryptoKey;
            hiddenValue = value ^ currentCryptoKey;
        }

        // The key used by values created from now on.
        public static void SetNewCryptoKey(int newKey)
        {
            cryptoKey = newKey;
        }

        public static int Encrypt(int value, int key)
        {
            return value ^ key;
        }

        public static int Decrypt(int value, int key)
        {
            return value ^ key;
        }

        // Re-hides this value under a new random key.
        public void RandomizeCryptoKey()
        {
            int value = GetDecrypted();
            lock (keys)
            {
                currentCryptoKey = keys.Next(int.MinValue, int.MaxValue);
            }
            hiddenValue = value ^ currentCryptoKey;
        }

        // Re-hides this value under the current default key.
        public void ApplyNewCryptoKey()
        {
            int value = GetDecrypted();
            currentCryptoKey = cryptoKey;
            hiddenValue = value ^ currentCryptoKey;
        }

        public int GetEncrypted()
        {
            return hiddenValue;
        }

        public int GetDecrypted()
        {
            return hiddenValue ^ currentCryptoKey;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.GetDecrypted();
        }

        public static ObscuredInt operator ++(ObscuredInt input)
        {
            return new ObscuredInt(input.GetDecrypted() + 1);
        }

        public static ObscuredInt operator --(ObscuredInt input)
        {
            return new ObscuredInt(input.GetDecrypted() - 1);
        }

        public static bool operator ==(ObscuredInt a, ObscuredInt b)
        {
            return a.GetDecrypted() == b.GetDecrypted();
        }

        public static bool operator !=(ObscuredInt a, ObscuredInt b)
        {
            return a.GetDecrypted() != b.GetDecrypted();
        }

        public bool Equals(ObscuredInt other)
        {
            return GetDecrypted() == other.GetDecrypted();
        }

        public override bool Equals(object obj)
        {
            return (obj is ObscuredInt && Equals((ObscuredInt)obj)) || (obj is int && GetDecrypted() == (int)obj);
        }

        public override int GetHashCode()
        {
            return GetDecrypted().GetHashCode();
        }

        public int CompareTo(ObscuredInt other)
        {
            return GetDecrypted().CompareTo(other.GetDecrypted());
        }

        public int CompareTo(int other)
        {
            return GetDecrypted().CompareTo(other);
        }

        public override string ToString()
        {
            return GetDecrypted().ToString();
        }

        public string ToString(string format)
        {
            return GetDecrypted().ToString(format);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return GetDecrypted().ToString(format, provider);
        }
    }

    // Reads an ObscuredInt from a JSON number and writes it as one.
    public class ObscuredIntJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ObscuredInt) || objectType == typeof(ObscuredInt?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return objectType == typeof(ObscuredInt) ? (object)new ObscuredInt() : null;
            }
            return (ObscuredInt)Convert.ToInt32(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((int)(ObscuredInt)value);
        }
    }
}

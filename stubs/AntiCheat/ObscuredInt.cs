// Stand-in for CodeStage.AntiCheat.ObscuredTypes.ObscuredInt (Anti-Cheat Toolkit, asset-store plugin): an int kept in
// memory xor-ed with a crypto key; converts implicitly to and from int, so it works wherever an int does. A plain JSON
// number in prefab data sets it (the [JsonConverter] below). A new key never changes the value.
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredIntJsonConverter))]
    public struct ObscuredInt
    {
        static int cryptoKey = 444444;

        [SerializeField] int currentCryptoKey;
        [SerializeField] int hiddenValue;

        ObscuredInt(int value, int key)
        {
            currentCryptoKey = key;
            hiddenValue = value ^ key;
        }

        // The key used by values created from now on.
        public static void SetNewCryptoKey(int newKey)
        {
            cryptoKey = newKey;
        }

        // Re-hides this value under a new random key.
        public void RandomizeCryptoKey()
        {
            this = new ObscuredInt(this, System.Random.Shared.Next(int.MinValue, int.MaxValue));
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value, cryptoKey);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.hiddenValue ^ value.currentCryptoKey;
        }

        public override string ToString()
        {
            return ((int)this).ToString();
        }
    }

    class ObscuredIntJsonConverter : JsonConverter<ObscuredInt>
    {
        public override ObscuredInt ReadJson(JsonReader reader, Type objectType, ObscuredInt existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return Convert.ToInt32(reader.Value);
        }

        public override void WriteJson(JsonWriter writer, ObscuredInt value, JsonSerializer serializer)
        {
            writer.WriteValue((int)value);
        }
    }
}

// Stand-in for Easy Save 2 (asset-store plugin): ES2.Save/Load/Exists/Delete with paths "file?tag=T&encrypt=true&password=P".
// One file holds many tags; each Save rewrites the file at once, so values survive a restart. Files live in ES2.Folder
// (default Application.persistentDataPath; tests may point it elsewhere); a rooted file path is used as is.
// With encrypt=true a tag's bytes are xor-ed with the password (loading needs the same password).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ES2Internal;
using UnityEngine;

public static class ES2
{
    static string folder;

    public static string Folder
    {
        get { return folder ?? Application.persistentDataPath; }
        set { folder = value; }
    }

    public static void Save<T>(T param, string path)
    {
        ES2Path p = ES2Path.Parse(path);
        var ms = new MemoryStream();
        using (var bw = new BinaryWriter(ms, Encoding.UTF8, true))
        {
            ES2TypeManager.WriteValue(new ES2Writer(bw), ES2TypeManager.TypeOf(typeof(T), param), param);
        }
        byte[] data = ms.ToArray();
        Dictionary<string, byte[]> tags = ReadFile(p.FullPath);
        tags[p.tag] = p.encrypt ? Xor(data, p.password, true) : Prefix(data, 0);
        WriteFile(p.FullPath, tags);
    }

    public static T Load<T>(string path)
    {
        ES2Path p = ES2Path.Parse(path);
        byte[] data;
        if (!ReadFile(p.FullPath).TryGetValue(p.tag, out data))
        {
            throw new InvalidOperationException("ES2: no tag '" + p.tag + "' in " + p.FullPath);
        }
        if (data[0] == 1)
        {
            if (!p.encrypt)
            {
                throw new InvalidOperationException("ES2: tag '" + p.tag + "' is encrypted; load it with encrypt=true and its password");
            }
            data = Xor(data, p.password, false);
        }
        else
        {
            data = Prefix(data, -1);
        }
        using (var br = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
        {
            return (T)ES2TypeManager.ReadValue(new ES2Reader(br), typeof(T));
        }
    }

    public static bool Exists(string path)
    {
        ES2Path p = ES2Path.Parse(path);
        if (!p.hasTag)
        {
            return File.Exists(p.FullPath);
        }
        return ReadFile(p.FullPath).ContainsKey(p.tag);
    }

    // Without a tag deletes the file; with one, removes only that tag.
    public static void Delete(string path)
    {
        ES2Path p = ES2Path.Parse(path);
        if (!p.hasTag)
        {
            if (File.Exists(p.FullPath))
            {
                File.Delete(p.FullPath);
            }
            return;
        }
        Dictionary<string, byte[]> tags = ReadFile(p.FullPath);
        if (tags.Remove(p.tag))
        {
            WriteFile(p.FullPath, tags);
        }
    }

    static byte[] Prefix(byte[] data, int mode)
    {
        if (mode < 0)
        {
            var stripped = new byte[data.Length - 1];
            Array.Copy(data, 1, stripped, 0, stripped.Length);
            return stripped;
        }
        var prefixed = new byte[data.Length + 1];
        prefixed[0] = (byte)mode;
        Array.Copy(data, 0, prefixed, 1, data.Length);
        return prefixed;
    }

    static byte[] Xor(byte[] data, string password, bool encrypt)
    {
        byte[] key = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(password) ? "ES2" : password);
        byte[] src = encrypt ? data : Prefix(data, -1);
        var dst = new byte[src.Length];
        for (int i = 0; i < src.Length; i++)
        {
            dst[i] = (byte)(src[i] ^ key[i % key.Length]);
        }
        return encrypt ? Prefix(dst, 1) : dst;
    }

    const int Magic = 0x32534545; // "EES2"

    static Dictionary<string, byte[]> ReadFile(string file)
    {
        var tags = new Dictionary<string, byte[]>();
        if (!File.Exists(file))
        {
            return tags;
        }
        using (var br = new BinaryReader(File.OpenRead(file), Encoding.UTF8))
        {
            if (br.BaseStream.Length < 8 || br.ReadInt32() != Magic)
            {
                throw new InvalidDataException("ES2: " + file + " is not an ES2 file");
            }
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string tag = br.ReadString();
                tags[tag] = br.ReadBytes(br.ReadInt32());
            }
        }
        return tags;
    }

    static void WriteFile(string file, Dictionary<string, byte[]> tags)
    {
        string dir = Path.GetDirectoryName(file);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
        string temp = file + ".tmp";
        using (var bw = new BinaryWriter(File.Create(temp), Encoding.UTF8))
        {
            bw.Write(Magic);
            bw.Write(tags.Count);
            foreach (KeyValuePair<string, byte[]> e in tags)
            {
                bw.Write(e.Key);
                bw.Write(e.Value.Length);
                bw.Write(e.Value);
            }
        }
        File.Move(temp, file, true);
    }

    class ES2Path
    {
        public string file;
        public string tag = "";
        public bool hasTag;
        public bool encrypt;
        public string password;

        public string FullPath
        {
            get { return Path.IsPathRooted(file) ? file : Path.Combine(Folder, file); }
        }

        public static ES2Path Parse(string path)
        {
            var p = new ES2Path();
            int q = path.IndexOf('?');
            p.file = q < 0 ? path : path.Substring(0, q);
            if (q >= 0)
            {
                foreach (string part in path.Substring(q + 1).Split('&'))
                {
                    int eq = part.IndexOf('=');
                    string k = eq < 0 ? part : part.Substring(0, eq);
                    string v = eq < 0 ? "" : part.Substring(eq + 1);
                    switch (k.ToLowerInvariant())
                    {
                        case "tag": p.tag = v; p.hasTag = true; break;
                        case "encrypt": p.encrypt = v.ToLowerInvariant() == "true"; break;
                        case "password": p.password = v; break;
                    }
                }
            }
            if (string.IsNullOrEmpty(p.file))
            {
                throw new ArgumentException("ES2: no file name in path '" + path + "'");
            }
            return p;
        }
    }
}

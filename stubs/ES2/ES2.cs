// Stand-in for Easy Save 2 (asset-store plugin): ES2.Save/Load/Exists (of a tag, or of a file) with paths "file?tag=T&encrypt=true&password=P",
// and Delete(file). One file holds many tags; each Save rewrites the file at once, so values survive a restart. Files
// live in ES2.Folder (default Application.persistentDataPath; tests may point it elsewhere). With encrypt=true a tag's
// bytes are xor-ed with the password.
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
        string tag, password;
        string file = Parse(path, out tag, out password);
        var data = new MemoryStream();
        ES2TypeManager.WriteValue(new ES2Writer(new BinaryWriter(data)), typeof(T), param);
        Dictionary<string, byte[]> tags = ReadFile(file);
        tags[tag] = Xor(data.ToArray(), password);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (var bw = new BinaryWriter(File.Create(file)))
        {
            bw.Write(tags.Count);
            foreach (KeyValuePair<string, byte[]> e in tags)
            {
                bw.Write(e.Key);
                bw.Write(e.Value.Length);
                bw.Write(e.Value);
            }
        }
    }

    public static T Load<T>(string path)
    {
        string tag, password;
        byte[] data = Xor(ReadFile(Parse(path, out tag, out password))[tag], password);
        return (T)ES2TypeManager.ReadValue(new ES2Reader(new BinaryReader(new MemoryStream(data))), typeof(T));
    }

    public static bool Exists(string path)
    {
        string tag, password;
        string file = Parse(path, out tag, out password);
        return tag == null ? File.Exists(file) : ReadFile(file).ContainsKey(tag);
    }

    // Deletes the whole file.
    public static void Delete(string path)
    {
        string tag, password;
        string file = Parse(path, out tag, out password);
        if (File.Exists(file))
        {
            File.Delete(file);
        }
    }

    // The file's full path, its tag and the password (null unless encrypt=true).
    static string Parse(string path, out string tag, out string password)
    {
        string[] parts = path.Split('?', '&');
        var query = new Dictionary<string, string>();
        for (int i = 1; i < parts.Length; i++)
        {
            int eq = parts[i].IndexOf('=');
            query[parts[i].Substring(0, eq)] = parts[i].Substring(eq + 1);
        }
        query.TryGetValue("tag", out tag);
        string encrypt;
        password = query.TryGetValue("encrypt", out encrypt) && encrypt == "true" ? query["password"] : null;
        return Path.Combine(Folder, parts[0]);
    }

    static byte[] Xor(byte[] data, string password)
    {
        if (password != null)
        {
            byte[] key = Encoding.UTF8.GetBytes(password);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= key[i % key.Length];
            }
        }
        return data;
    }

    static Dictionary<string, byte[]> ReadFile(string file)
    {
        var tags = new Dictionary<string, byte[]>();
        if (File.Exists(file))
        {
            using (var br = new BinaryReader(File.OpenRead(file)))
            {
                for (int n = br.ReadInt32(); n > 0; n--)
                {
                    tags[br.ReadString()] = br.ReadBytes(br.ReadInt32());
                }
            }
        }
        return tags;
    }
}

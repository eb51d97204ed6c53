/*
 * Easy Save handler for BuffManager that stores the buff count and each buff's PrefId and Level.
 * Read rebuilds each BuffData through its id and level constructor. The cached prefab, units and
 * implementation are not saved, so a loaded buff needs Init before Update, Reset or Exit.
 */
using System.Collections.Generic;
using ES2Internal;
using Game;
public class ES2_BuffManager : ES2Type
{
    public ES2_BuffManager() : base(typeof(BuffManager))
    {
       
    }

    public override void Write(object obj, ES2Writer writer)
    {
        var mgr = (BuffManager)obj;

        int c = mgr.BuffList.Count;

        writer.writer.Write(c);

        for (int i = 0; i < c; i++)
        {
            var buff = mgr.BuffList[i];
            writer.writer.Write(buff.PrefId);
            writer.writer.Write(buff.Level);
        }
    }

    public override object Read(ES2Reader reader)
    {
        BuffManager res = new BuffManager();

        res.BuffList = new List<BuffData>();

        // This must read the same count that Write put first.
        var c = reader.reader.ReadInt32();

        for (int i = 0; i < c; i++)
        {
            string id = reader.reader.ReadString();
            int level = reader.reader.ReadInt32();           

            BuffData b = new BuffData(id, level);

            res.BuffList.Add(b);
        }

        return res;
    }
}

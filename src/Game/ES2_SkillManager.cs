/*
 * Tells the ES2 save system how to write and read a SkillManager, as a count followed by each
 * skill's PrefId, Level, Triggered and Locked. Read must consume the fields in exactly the order
 * and types that Write emits them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ES2Internal;
using Game;

[EditorBrowsable(state: EditorBrowsableState.Always)]
public class ES2_SkillManager : ES2Type
{
    public ES2_SkillManager() : base(typeof(SkillManager))
    {
        this.key = 25;
    }

    public override void Write(object data, ES2Writer writer)
    {
        var mgr = (SkillManager)data;

        int c = mgr.SkillList.Count;

        writer.writer.Write(c);

        for (int i = 0; i < c; i++)
        {
            var s = mgr.SkillList[i];
            writer.writer.Write(s.PrefId);
            writer.writer.Write(s.Level);
            writer.writer.Write(s.Triggered);
            writer.writer.Write(s.Locked);
        }
    }

    public override object Read(ES2Reader reader)
    {
        SkillManager res = new SkillManager();

        // Read builds a fresh manager, so only these four fields of each SkillData are restored;
        // the rest keep the defaults from new SkillData().
        res.SkillList = new List<SkillData>();

        var c = reader.reader.ReadInt32();

        for (int i = 0; i < c; i++)
        {
            var s = new SkillData();
            s.PrefId = reader.reader.ReadString();
            s.Level = reader.reader.ReadInt32();
            s.Triggered = reader.reader.ReadBoolean();
            s.Locked = reader.reader.ReadBoolean();

            res.SkillList.Add(s);
        }

        return res;
    }
}

/*
 * Saves and loads a UnitData for ES2: scalar fields go first through the raw writer, then the fix
 * attributes and the skill, item and buff managers go through the ES2 writer, which uses their own
 * registered types. Read must follow the same order and types field by field, or every later value
 * is read from the wrong bytes.
 */
using System.ComponentModel;
using ES2Internal;
using Game;

[EditorBrowsable(state : EditorBrowsableState.Always)]
public class ES2_UnitData : ES2Type
{	
	public ES2_UnitData(): base(typeof(UnitData))
	{
		this.key = 25;
	}

	public override void Write(object data, ES2Writer writer)
	{
		UnitData ps = (UnitData)data;
		        
		// Spec is stored as its int value, so reordering ESpec members changes what saved numbers
		// mean.
		writer.writer.Write((int)ps.Spec);
		writer.writer.Write(ps.PrefId);
		writer.writer.Write(ps.SoulId);
		writer.writer.Write(ps.CurStage);
		writer.writer.Write(ps.CurStageFailed);		
		writer.writer.Write(ps.Exp);
		writer.writer.Write(ps.Reborn);
		writer.writer.Write(ps.Level);
		writer.writer.Write(ps.AILevel);
		writer.writer.Write(ps.PosIndex);
		writer.writer.Write(ps.IsLocked);
		writer.writer.Write(ps.MustExplode);		
		writer.writer.Write(ps.UseEmote);
		writer.writer.Write(ps.ProvokeP);
		writer.writer.Write(ps.HurtP);
		writer.writer.Write(ps.AngryP);
		writer.writer.Write(ps.DropHeart);
		writer.writer.Write(ps.AIPaused);
		writer.writer.Write(ps.NoTakeDamage);
        writer.writer.Write(ps.UseFixData);
        // Only the inner attribute set is stored; Read wraps it in a new UnitDataFix, so only that
        // attribute set is restored.
        writer.Write(ps.FixData.FixData);
        writer.Write(ps.SkillMgr);
		writer.Write(ps.ItemMgr);
		writer.Write(ps.BuffMgr);
	}

	public override object Read(ES2Reader reader)
	{
		UnitData ps = new UnitData();
        
        // The cast back to ESpec mirrors the int written for Spec.
        ps.Spec = (UnitData.ESpec)reader.reader.ReadInt32();
        ps.PrefId = reader.reader.ReadString();
        ps.SoulId = reader.reader.ReadString();
        ps.CurStage = reader.reader.ReadInt32();
		ps.CurStageFailed = reader.reader.ReadBoolean();
        ps.Exp = reader.reader.ReadInt32();
        ps.Reborn = reader.reader.ReadInt32();
        ps.Level = reader.reader.ReadInt32();
        ps.AILevel = reader.reader.ReadInt32();
        ps.PosIndex = reader.reader.ReadInt32();
        ps.IsLocked = reader.reader.ReadBoolean();

        ps.MustExplode = reader.reader.ReadBoolean();		
        ps.UseEmote = reader.reader.ReadBoolean();
        ps.ProvokeP = reader.reader.ReadSingle();
        ps.HurtP = reader.reader.ReadSingle();
        ps.AngryP = reader.reader.ReadSingle();
		ps.DropHeart = reader.reader.ReadBoolean();		
		ps.AIPaused = reader.reader.ReadBoolean();		
        ps.NoTakeDamage = reader.reader.ReadBoolean();
        ps.UseFixData = reader.reader.ReadBoolean();

        ps.FixData = new UnitDataFix();
        ps.FixData.FixData = reader.Read<UnitAttribute>();
        // The managers are read in the same order as the writer.Write calls above: skills, then
        // items, then buffs.
        ps.SkillMgr = reader.Read<SkillManager>();
		ps.ItemMgr = reader.Read<ItemManager>();
		ps.BuffMgr = reader.Read<BuffManager>();

		return ps;
	}
}

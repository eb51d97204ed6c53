/*
 * Serialises a UnitAttribute for ES2 as seven fixed fields: floats for speeds and modifiers, ints
 * for Hp and Atk. Read mirrors Write's order, so changing one without the other misaligns every
 * later value in the stream.
 */
using System.ComponentModel;
using ES2Internal;

using Game;

[EditorBrowsable(state : EditorBrowsableState.Always)]
public class ES2_UnitAttribute : ES2Type
{	
	public ES2_UnitAttribute(): base(typeof(UnitAttribute))
	{
		this.key = 25;
	}

	public override void Write(object data, ES2Writer writer)
	{
		UnitAttribute attri = (UnitAttribute)data;

		writer.writer.Write(attri.AgiSpeed);
        writer.writer.Write(attri.Hp);
        writer.writer.Write(attri.Atk);
        writer.writer.Write(attri.DamageAddition);
        writer.writer.Write(attri.DamageCut);
        writer.writer.Write(attri.AnimSpeedMultiplier);
        writer.writer.Write(attri.CDReduction);
    }

	public override object Read(ES2Reader reader)
	{
		UnitAttribute attri = new UnitAttribute();

		// Each Read call must match the type of the field Write passed, since Write picks its
		// overload from that type.
		attri.AgiSpeed = reader.reader.ReadSingle();
		attri.Hp = reader.reader.ReadInt32();
		attri.Atk = reader.reader.ReadInt32();
        attri.DamageAddition = reader.reader.ReadSingle();
        attri.DamageCut = reader.reader.ReadSingle();
        attri.AnimSpeedMultiplier = reader.reader.ReadSingle();
		attri.CDReduction = reader.reader.ReadSingle();

		return attri;
	}
}

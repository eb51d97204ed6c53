/*
 * Easy Save handler for ItemManager. Write stores the item count, then each item's PrefId string
 * and Level int. Read consumes them in the same order to build a new ItemList. Only these two
 * fields per item are saved, so both methods must change together.
 */
using System.Collections.Generic;
using ES2Internal;
using Game;

public class ES2_ItemManager : ES2Type
{
    public ES2_ItemManager() : base(typeof(ItemManager))
    {
       
    }

    public override void Write(object obj, ES2Writer writer)
    {
        var mgr = (ItemManager)obj;

        int c = mgr.ItemList.Count;

        writer.writer.Write(c);

        for (int i = 0; i < c; i++)
        {
            var item = mgr.ItemList[i];
            writer.writer.Write(item.PrefId);
            writer.writer.Write(item.Level);
        }
    }

    public override object Read(ES2Reader reader)
    {
        ItemManager res = new ItemManager();

        res.ItemList = new List<ItemData>();

        // A count of zero leaves an empty list.
        var c = reader.reader.ReadInt32();

        for (int i = 0; i < c; i++)
        {
            var s = new ItemData();
            s.PrefId = reader.reader.ReadString();
            s.Level = reader.reader.ReadInt32();            

            res.ItemList.Add(s);
        }

        return res;
    }
}

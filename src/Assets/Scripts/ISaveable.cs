using System.IO;

namespace Game
{
    // data that writes itself to and reads itself from a binary save file
    public interface ISaveable
    {
        void SaveToFile(BinaryWriter bw);
        void LoadFromFile(BinaryReader br);
    }
}

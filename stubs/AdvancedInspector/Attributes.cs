// Stand-in for Advanced Inspector (asset-store editor plugin): the inspector-layout attributes the game's fields and
// methods carry; they only describe editor display and do nothing here.
using System;

namespace AdvancedInspector
{
    public class InspectAttribute : Attribute
    {
        public int Priority { get; set; }
    }

    public class CollectionAttribute : Attribute
    {
        public bool AlwaysExpanded { get; set; }
    }

    public class BackgroundAttribute : Attribute
    {
        public BackgroundAttribute(float r, float g, float b)
        {
        }
    }

    public class GroupAttribute : Attribute
    {
        public GroupAttribute(string name)
        {
        }

        public GroupAttribute(string name, float r, float g, float b)
        {
        }
    }
}

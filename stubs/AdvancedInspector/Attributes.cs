// Stand-in for Advanced Inspector (asset-store editor plugin): the inspector-layout attributes the game's fields and
// methods carry; they only describe editor display and do nothing here.
using System;

namespace AdvancedInspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class InspectAttribute : Attribute
    {
        public int Priority { get; set; }
        public string MethodName { get; private set; }

        public InspectAttribute()
        {
        }

        public InspectAttribute(string methodName)
        {
            MethodName = methodName;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class CollectionAttribute : Attribute
    {
        public bool AlwaysExpanded { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public class BackgroundAttribute : Attribute
    {
        public float R, G, B, A;

        public BackgroundAttribute(float r, float g, float b, float a = 1f)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false)]
    public class GroupAttribute : Attribute
    {
        public string Name { get; private set; }
        public float R, G, B;
        public int Priority { get; set; }

        public GroupAttribute(string name)
        {
            Name = name;
        }

        public GroupAttribute(string name, float r, float g, float b)
        {
            Name = name;
            R = r;
            G = g;
            B = b;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class TitleAttribute : Attribute
    {
        public string Text { get; private set; }

        public TitleAttribute(string text)
        {
            Text = text;
        }
    }
}

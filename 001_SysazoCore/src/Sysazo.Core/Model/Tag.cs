using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A tag and the number of content items using it; Weight and Size are set when a tag cloud is drawn.
    /// </summary>
    [Serializable]
    public class Tag
    {
        public Tag(string name, int count)
        {
            Name = name;
            Count = count;
        }

        public string Name { get; private set; }

        public int Count { get; private set; }

        public double Weight { get; set; }

        public int Size { get; set; }
    }
}

using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A dashboard of widgets; shared when UserID is null.
    /// </summary>
    [Serializable]
    public class Dashboard
    {
        public int ID { get; set; }

        public int? UserID { get; set; }

        public string Name { get; set; }

        public byte Columns { get; set; }

        public short? Weight { get; set; }
    }
}

using System;
using Sysazo.Core.Collections;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// A widget placed on a dashboard at a row and column, with its own settings.
    /// </summary>
    [Serializable]
    public class Widget
    {
        public Widget()
        {
            WidgetData = new PersistableDictionary();
        }

        public int ID { get; set; }

        public int DashboardID { get; set; }

        public string Name { get; set; }

        public short Row { get; set; }

        public short Column { get; set; }

        public PersistableDictionary WidgetData { get; set; }
    }
}

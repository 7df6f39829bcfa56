/*
 * Holds one typed choice for the list fields: its display text, a value of type TValue and an
 * enabled flag. The constructors chain, so any part not given stays null text, default(TValue) or
 * enabled.
 */
using System.Web;

namespace Sysazo.Lemoon.Web.UI.WebControls
{
    public class ListItem<TValue>
    {
        public ListItem()
        {
            this.Text = null;
            this.Value = default(TValue);
            this.Enabled = true;
        }

        public ListItem(string text)
            : this()
        {
            this.Text = text;
            this.Value = default(TValue);
        }

        public ListItem(string text, TValue value)
            : this(text)
        {
            this.Value = value;
        }

        public ListItem(string text, TValue value, bool enabled)
            : this(text, value)
        {
            this.Enabled = enabled;
        }

        public string Text { get; set; }
        public TValue Value { get; set; }
        public bool Enabled { get; set; }
    }
}

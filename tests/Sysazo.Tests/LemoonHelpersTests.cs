/*
 * Checks that persisted properties become form controls, labelled by their Render name, holding
 * defaults for new items and current values for edited ones. It also checks that posted metadata
 * text is converted by a type name.
 */
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Lemoon.Helpers;
using Xunit;

namespace Sysazo.Tests
{
    public class LemoonHelpersTests
    {
        public class Article
        {
            [Persisted, Render(Name = "Heading"), DefaultValue("Untitled")]
            public string Heading { get; set; }

            // the content type designer keeps default values as text
            [Persisted, DefaultValue("3")]
            public int Count { get; set; }
        }

        [Fact]
        public void PersistedFieldsBecomeFormFieldsHoldingDefaultsWhenNewAndValuesWhenEdited()
        {
            var created = new Article().GetPersistedFields().CreateFormControls(true).ToDictionary(x => ((Control)x).ID);
            Assert.Equal("Untitled", created["Heading"].Value);
            // The text default 3 comes back as the int 3, matching the property's type.
            Assert.Equal(3, created["Count"].Value);
            Assert.Equal("Heading", created["Heading"].Label);

            var edited = new Article { Heading = "Fish", Count = 7 }.GetPersistedFields().CreateFormControls(false).ToDictionary(x => ((Control)x).ID);
            Assert.Equal("Fish", edited["Heading"].Value);
            Assert.Equal(7, edited["Count"].Value);
        }

        [Fact]
        public void PostedMetadataIsTypedByItsTypeName()
        {
            Assert.Equal(42, FormHelper.Parse("int", "42"));
            Assert.Equal(true, FormHelper.Parse("bool", "True"));
            Assert.Equal("7", FormHelper.Parse("string", "7"));
            // Text that does not parse as the named type comes back unchanged as a string.
            Assert.Equal("many", FormHelper.Parse("int", "many"));
        }
    }
}

/*
 * Checks that PersistanceHelper turns a PersistableDictionary into XML and back with each value
 * keeping its type. It also checks that the XPath query built from one ToXElement result finds the
 * matching stored value. A second test covers properties marked Persisted: they are listed in
 * Render weight order and set from string values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Sysazo.Core.Collections;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Xunit;

namespace Sysazo.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// Count and Roles carry Persisted with weights 20 and 10, and NotPersisted has no
        /// attribute, so it must not appear in GetPersistedFields.
        /// </summary>
        public class Persisting
        {
            [Persisted, Render(Weight = 20)]
            public int Count { get; set; }

            [Persisted, Render(Weight = 10)]
            public List<RoleRef> Roles { get; set; }

            public string NotPersisted { get; set; }
        }

        [Fact]
        public void PersistedXmlRoundTripsAndAnswersTheRepositoryQuery()
        {
            var published = new DateTime(2020, 5, 1, 12, 30, 0, DateTimeKind.Utc);
            var data = new PersistableDictionary();
            // The ampersand and angle brackets must be escaped in the XML and come back unchanged
            // on load.
            data["Title"] = "Fish & <chips>";
            data["Count"] = 3;
            data["Visible"] = true;
            data["Published"] = published;
            data["Tags"] = new List<string> { "a", "b" };
            // An item that itself contains a comma must survive as one item, not be split on load.
            data["Options"] = new List<string> { "Red, green", "Blue" };
            data["Roles"] = new List<RoleRef> { new RoleRef { ID = 4 } };

            var xml = PersistanceHelper.ToXml(data);

            // the query SqlContentRepository builds from a searched value
            var searched = PersistanceHelper.ToXElement(new PersistedValue { Name = "Count", Value = 3 });
            // The XPath takes the first p under d whose n and t attributes equal those of the
            // searched element.
            var path = string.Format(@"(/d/p[@n = ""{0}"" and @t = ""{1}""])[1]", searched.Attribute("n").Value, searched.Attribute("t").Value);
            Assert.Equal(searched.Value, XDocument.Parse(xml).XPathSelectElement(path).Value);

            var loaded = xml.ToPersistableDictionary();
            Assert.Equal("Fish & <chips>", loaded["Title"]);
            Assert.Equal(3, loaded["Count"]);
            Assert.Equal(true, loaded["Visible"]);
            // The value is built with DateTimeKind.Utc, so equality after load also checks the
            // stored instant.
            Assert.Equal(published, loaded["Published"]);
            Assert.Equal(new List<string> { "a", "b" }, loaded["Tags"]);
            Assert.Equal(new List<string> { "Red, green", "Blue" }, loaded["Options"]);
            Assert.Equal(4, ((List<RoleRef>)loaded["Roles"]).Single().ID);
        }

        [Fact]
        public void PersistedPropertiesAreReadInWeightOrderAndSetFromFormValues()
        {
            var item = new Persisting { Count = 1, Roles = new List<RoleRef>() };

            // Roles, with weight 10, comes before Count, with weight 20, so the order is by
            // ascending weight and not by declaration.
            Assert.Equal(new[] { "Roles", "Count" }, PersistanceHelper.GetPersistedFields(item).Select(x => x.Name));

            // Values arrive as strings as from a form: "42" must become the int 42, and "1,2" must
            // become two RoleRef items with IDs 1 and 2.
            PersistanceHelper.SetPersistedValues(item, new[]
            {
                new PersistedValue { Name = "Count", Value = "42" },
                new PersistedValue { Name = "Roles", Value = "1,2" }
            });
            Assert.Equal(42, item.Count);
            Assert.Equal(new int?[] { 1, 2 }, item.Roles.Select(x => x.ID));
        }
    }
}

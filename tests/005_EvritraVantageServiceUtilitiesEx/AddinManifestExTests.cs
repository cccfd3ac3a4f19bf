/*
 * Tests that AddinManifestEx reads and writes the add-in manifest XML. One test parses a sample,
 * writes it back with ToXml and parses that output again, so every default value must survive both
 * directions. The other test checks that a filter holding quotes, & and < is written inside a
 * CDATA section.
 */
using System.Collections.Generic;
using Evritra.VantageService.UtilitiesExtensions.Addin;
using Xunit;

namespace Evritra.VantageService.UtilitiesExtensions.Tests
{
    public class AddinManifestExTests
    {
        /// <summary>
        /// The filter sits in CDATA because a bare &lt; or &amp;&amp; would not be valid XML. k2
        /// has no needReset attribute, so after the round trip its NeedReset must read as false.
        /// </summary>
        private const string Manifest =
            "<Addin><DefaultValues><Priority>7</Priority><Apps>" +
            "<App id=\"a1\"><Filter><![CDATA[x < 2 && y]]></Filter><Configs>" +
            "<Config key=\"k1\" needReset=\"true\"><DefaultValue>v1</DefaultValue></Config>" +
            "<Config key=\"k2\"><DefaultValue>v2</DefaultValue></Config>" +
            "</Configs></App></Apps></DefaultValues></Addin>";

        [Fact]
        public void FromXml_ToXml_RoundTripsDefaultValues()
        {
            // Parsing the output of ToXml means a value dropped by ToXml or misread by FromXml
            // fails the checks below.
            AddinManifestEx manifest = AddinManifestEx.FromXml(AddinManifestEx.FromXml(Manifest).ToXml());

            Assert.Equal("7", manifest.DefaultValues.Priority);
            App app = Assert.Single(manifest.DefaultValues.Apps);
            Assert.Equal("a1", app.Id);
            Assert.Equal("x < 2 && y", app.Filter);
            Assert.Equal(2, app.Configs.Length);
            Assert.Equal(("k1", true, "v1"), (app.Configs[0].Key, app.Configs[0].NeedReset, app.Configs[0].DefaultValue));
            Assert.Equal(("k2", false, "v2"), (app.Configs[1].Key, app.Configs[1].NeedReset, app.Configs[1].DefaultValue));
        }

        [Fact]
        public void ToXml_WritesFilterAsCData()
        {
            var manifest = new AddinManifestEx
            {
                DefaultValues = new DefaultValues
                {
                    Apps = new List<App> { new App { Id = "a1", Filter = "brand == \"C\" & os < 11" } }
                }
            };

            // The expected text shows the filter's quotes, & and < written as they are inside
            // CDATA, with no entity escaping.
            Assert.Contains("<Filter><![CDATA[brand == \"C\" & os < 11]]></Filter>", manifest.ToXml());
        }
    }
}

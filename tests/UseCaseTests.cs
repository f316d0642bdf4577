/*
 * Runs each use case of the component once. Loading registers its part as a service. The dialog
 * and the API each produce an Ecu1 extract of the demo, and the exporter can be driven directly
 * with debug names. Broken references can be counted instead of prompted.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes;
using torneTec.SystemDesk.Components.SystemExtract;
using torneTec.SystemDesk.Components.SystemExtract.ExportedTypes;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using Xunit;
using static SystemExtract.Tests.Host;

namespace SystemExtract.Tests
{
    /// <summary>One test for each use case of the component.</summary>
    public class UseCaseTests
    {
        [Fact]
        public void LoadingTheComponentPublishesItsPart()
        {
            // Clears the registration first, so the assertion sees only what Load registers.
            ServiceProvider.Register<ICreateSystemExtracts>(null);

            new SystemExtractComponent().Load();

            Assert.IsType<SystemExtractPart>(ServiceProvider.TryGetService<ICreateSystemExtracts>());
        }

        [Fact]
        public void TheDialogExportsTheChosenEcus()
        {
            var system = LoadDemo();
            var file = NewPath();

            // Unticking Ecu2 leaves Ecu1 as the only export, and ".arxml" is appended to the typed
            // path, as the load below expects.
            var output = WithConsole($"FilePath={file}\nEcuList 2\nok\n", () => Part.CreateSystemExtract((object)system));

            Assert.Contains("== Export System Extract ==", output);
            var xml = XDocument.Load(file + ".arxml");
            Assert.Equal("SYSTEM_EXTRACT", xml.Descendants("CATEGORY").Single().Value);
            Assert.Equal(new[] { "/Demo/Ecu1" }, Refs(xml, "FIBEX-ELEMENT-REF").Where(r => r.Contains("Ecu")));
        }

        [Fact]
        public void TheApiExtractReroutesTheConnectionOfTheRemovedComponent()
        {
            var xml = ExtractEcu1(LoadDemo());

            Assert.Equal("AUTOSAR 4.3.0", xml.Root.Attribute("SCHEMA").Value);
            var extractPackage = Element(xml, "AR-PACKAGE", "SystemExtract");
            Assert.Equal(new[] { "DemoSystem", "CanBus", "Vehicle" }, extractPackage.Element("ELEMENTS").Elements().Select(e => e.Element("SHORT-NAME").Value));
            Assert.DoesNotContain("/Demo/Ecu2", xml.ToString());
            Assert.DoesNotContain("DisplayType", xml.ToString());
            // Display is absent from the extract, so only Sensor's mapping and prototype remain.
            Assert.Equal(new[] { "SensorOnEcu1" }, Names(xml, "SWC-TO-ECU-MAPPING"));
            var composition = Element(xml, "COMPOSITION-SW-COMPONENT-TYPE", "Vehicle");
            Assert.Equal(new[] { "Sensor" }, Names(composition, "SW-COMPONENT-PROTOTYPE"));
            // The connector to Display is gone and Sensor's port is delegated to the new outer
            // port SpeedOut.
            Assert.Empty(composition.Descendants("ASSEMBLY-SW-CONNECTOR"));
            Assert.Equal(new[] { "/Demo/SystemExtract/Vehicle/SpeedOut" }, Refs(composition, "OUTER-PORT-REF"));
            // The signal mapping of the display side now starts at the new port of the root composition.
            var displaySide = xml.Descendants("SENDER-RECEIVER-TO-SIGNAL-MAPPING").Last();
            Assert.Equal(new[] { "/Demo/SystemExtract/Vehicle/SpeedOut" }, Refs(displaySide, "CONTEXT-PORT-REF"));
            Assert.Empty(displaySide.Descendants("CONTEXT-COMPONENT-REF"));
        }

        [Fact]
        public void TheExporterTransformsAndExportsWithDebugNames()
        {
            var system = LoadDemo();
            var file = NewPath() + ".arxml";
            // With DEBUG set, clone names carry a "_cloned" suffix, as the assertions below show.
            var exporter = new SystemExtractExporter { DEBUG = true };

            // Exports Ecu1, with Ecu2 passed as the second list, under schema 4.0.3.
            WithConsole("", () => exporter.TransformAndExport(system, Ecus(system, "Ecu1"), Ecus(system, "Ecu2"), false, Serializer, file, ArSchemas.AUTOSAR_4_0_3));

            Assert.Equal("DemoSystem_1_cloned", exporter.SysExtract.ShortName.Value);
            Assert.Equal("/Demo/SystemExtract/DemoSystem_1_cloned", exporter.SysExtract.AUTOSARPathName);
            Assert.Contains("/Demo/SystemExtract/Vehicle_1_cloned/Sensor_cloned", File.ReadAllText(file));
        }

        [Fact]
        public void BrokenReferencesAreCountedWithoutDialogs()
        {
            var system = LoadDemo(("<ECU-INSTANCE-REF DEST=\"ECU-INSTANCE\">/Demo/Ecu1<", "<ECU-INSTANCE-REF DEST=\"ECU-INSTANCE\">/Demo/Missing<"));
            try
            {
                // The switch is static, so the finally block resets it and later tests prompt
                // again.
                WarningHelper.COUNT_ERRORS = true;

                var xml = ExtractEcu1(system);

                // The mapping's reference is checked when mappings are pruned and when components are sorted.
                Assert.Equal(2, WarningHelper.Errors);
                Assert.Equal("SYSTEM_EXTRACT", xml.Descendants("CATEGORY").Single().Value);
            }
            finally
            {
                WarningHelper.COUNT_ERRORS = false;
            }
        }
    }
}

/*
 * Tests the export rules through two entry points. One is the dialog call, driven by console lines
 * passed to WithConsole. The other is the dialog-less call, which takes a system, an ECU list, a
 * flag, a file path and a schema. Most tests edit the demo model with (find, replace) string pairs
 * given to LoadDemo, extract Ecu1, and check the resulting XML with Refs, Names and Element. The
 * constants and builders below produce the ARXML text that these pairs search for or splice in.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes;
using Xunit;
using static SystemExtract.Tests.Host;

namespace SystemExtract.Tests
{
    /// <summary>The rules the use cases rest on, related cases grouped.</summary>
    public class RuleTests
    {
        /// <summary>
        /// The dialog prints this heading each time it is shown, so counting it in the output tells
        /// how often the dialog appeared.
        /// </summary>
        const string DialogTitle = "== Export System Extract ==";
        /// <summary>
        /// This string replaces Ecu1Ref to point the ECU reference at a path that does not exist.
        /// Both strings end at the '&lt;' of the closing tag, so a pair matches only the opening
        /// tag and the path.
        /// </summary>
        const string MissingEcu1 = "<ECU-INSTANCE-REF DEST=\"ECU-INSTANCE\">/Demo/Missing<";
        const string Ecu1Ref = "<ECU-INSTANCE-REF DEST=\"ECU-INSTANCE\">/Demo/Ecu1<";
        /// <summary>
        /// Reference to the root composition prototype of DemoSystem, used as the first step of
        /// every in-system instance reference built below.
        /// </summary>
        const string RootRef = "<CONTEXT-COMPOSITION-REF DEST=\"ROOT-SW-COMPOSITION-PROTOTYPE\">/Demo/DemoSystem/Root</CONTEXT-COMPOSITION-REF>";

        /// <summary>
        /// Instance reference from the root composition to a prototype inside Vehicle; for example,
        /// ComponentIref("Sensor") targets /Demo/Vehicle/Sensor.
        /// </summary>
        static string ComponentIref(string component) =>
            $"<COMPONENT-IN-SYSTEM-INSTANCE-REF>{RootRef}<TARGET-COMPONENT-REF DEST=\"SW-COMPONENT-PROTOTYPE\">/Demo/Vehicle/{component}</TARGET-COMPONENT-REF></COMPONENT-IN-SYSTEM-INSTANCE-REF>";

        /// <summary>
        /// Conditional reference to the CAN connector named Conn of the given ECU; for example,
        /// ConnectorRef("Ecu2") points at /Demo/Ecu2/Conn.
        /// </summary>
        static string ConnectorRef(string ecu) =>
            $"<COMMUNICATION-CONNECTOR-REF-CONDITIONAL><COMMUNICATION-CONNECTOR-REF DEST=\"CAN-COMMUNICATION-CONNECTOR\">/Demo/{ecu}/Conn</COMMUNICATION-CONNECTOR-REF></COMMUNICATION-CONNECTOR-REF-CONDITIONAL>";

        /// <summary>
        /// Entry for the FIBEX-ELEMENTS list of the system, where dest is the element type and path
        /// is its full reference.
        /// </summary>
        static string FibexRef(string dest, string path) =>
            $"<FIBEX-ELEMENT-REF-CONDITIONAL><FIBEX-ELEMENT-REF DEST=\"{dest}\">{path}</FIBEX-ELEMENT-REF></FIBEX-ELEMENT-REF-CONDITIONAL>";

        /// <summary>
        /// Maps one data element to another, each given relative to /Demo; for example,
        /// "SpeedInterface/Speed" becomes /Demo/SpeedInterface/Speed.
        /// </summary>
        static string DataMapping(string first, string second) =>
            $"<DATA-PROTOTYPE-MAPPING><FIRST-DATA-PROTOTYPE-REF DEST=\"VARIABLE-DATA-PROTOTYPE\">/Demo/{first}</FIRST-DATA-PROTOTYPE-REF><SECOND-DATA-PROTOTYPE-REF DEST=\"VARIABLE-DATA-PROTOTYPE\">/Demo/{second}</SECOND-DATA-PROTOTYPE-REF></DATA-PROTOTYPE-MAPPING>";

        /// <summary>The demo with an interface mapping of the given data mappings on its assembly connector.</summary>
        static (string, string)[] MappedConnection(string dataMappings) => new[]
        {
            ("<SYSTEM>", "<PORT-INTERFACE-MAPPING-SET><SHORT-NAME>InterfaceMappings</SHORT-NAME><PORT-INTERFACE-MAPPINGS><VARIABLE-AND-PARAMETER-INTERFACE-MAPPING><SHORT-NAME>Mapping</SHORT-NAME>" +
                $"<DATA-MAPPINGS>{dataMappings}</DATA-MAPPINGS></VARIABLE-AND-PARAMETER-INTERFACE-MAPPING></PORT-INTERFACE-MAPPINGS></PORT-INTERFACE-MAPPING-SET><SYSTEM>"),
            ("<SHORT-NAME>SpeedConnection</SHORT-NAME>", "<SHORT-NAME>SpeedConnection</SHORT-NAME><MAPPING-REF DEST=\"VARIABLE-AND-PARAMETER-INTERFACE-MAPPING\">/Demo/InterfaceMappings/Mapping</MAPPING-REF>")
        };

        /// <summary>
        /// The null system, the null path and the unsupported schema are each reported with their
        /// own parameter or message. A null ECU list is accepted and gives the same summary as
        /// choosing no ECU.
        /// </summary>
        [Fact]
        public void TheDialogLessCallChecksItsArguments()
        {
            var system = LoadDemo();
            // No file exists at this path yet, so the call with the null list creates it, and the
            // later call meets an existing file.
            var file = NewPath() + ".arxml";

            // Both system and list are null here, and the reported parameter is system, so the
            // system is checked first.
            Assert.Equal("system", Assert.Throws<ArgumentNullException>(() => Part.CreateSystemExtract(null, null, false, file, ArSchemas.AUTOSAR_4_3_0)).ParamName);
            // The list is null here too, yet filePath is reported, which shows a null list is not
            // an argument error.
            Assert.Equal("filePath", Assert.Throws<ArgumentNullException>(() => Part.CreateSystemExtract(system, null, false, null, ArSchemas.AUTOSAR_4_3_0)).ParamName);
            Assert.Equal("The given schema version is not supported!",
                Assert.Throws<ArgumentException>(() => Part.CreateSystemExtract(system, null, false, file, ArSchemas.AUTOSAR_3_2_2)).Message);

            // A null ECU list counts as no ECU chosen.
            Assert.Contains("SystemExtract 95.800.4: without; ; with", WithConsole("", () => Part.CreateSystemExtract(system, null, true, file, ArSchemas.AUTOSAR_4_3_0)));

            // An existing file is kept unless the question is answered with Yes.
            var refused = WithConsole("No\n", () => Assert.Contains("already exists",
                Assert.ThrowsAny<Exception>(() => Part.CreateSystemExtract(system, null, true, file, ArSchemas.AUTOSAR_4_3_0)).Message));
            // The question names the file, and answering No is reported as info 95.800.5 besides
            // the exception.
            Assert.Contains("Question: SystemExtract 95.800.2: " + file, refused);
            Assert.Contains("Info: SystemExtract 95.800.5", refused);
        }

        /// <summary>
        /// Each invalid system goes through the dialog call and the API call. The dialog call must
        /// print an error line without ever showing the dialog. The API call must throw an
        /// ArgumentException carrying the same code.
        /// </summary>
        [Fact]
        public void SystemsInEcuConfigurationsAndCircularRootCompositionsAreRejected()
        {
            // Wrapping the whole AUTOSAR element in ECU-CONFIGURATION places the system inside an
            // ECU configuration.
            var inEcuConfiguration = LoadDemo(("<AUTOSAR SCHEMA=\"AUTOSAR 4.3.0\">", "<ECU-CONFIGURATION>"), ("</AUTOSAR>", "</ECU-CONFIGURATION>"));
            // Vehicle contains Inner, whose type contains Vehicle again.
            var circular = LoadDemo(
                ("<COMPONENTS>", "<COMPONENTS><SW-COMPONENT-PROTOTYPE><SHORT-NAME>Nested</SHORT-NAME><TYPE-TREF DEST=\"COMPOSITION-SW-COMPONENT-TYPE\">/Demo/Inner</TYPE-TREF></SW-COMPONENT-PROTOTYPE>"),
                ("<SYSTEM>", "<COMPOSITION-SW-COMPONENT-TYPE><SHORT-NAME>Inner</SHORT-NAME><COMPONENTS><SW-COMPONENT-PROTOTYPE><SHORT-NAME>Outer</SHORT-NAME><TYPE-TREF DEST=\"COMPOSITION-SW-COMPONENT-TYPE\">/Demo/Vehicle</TYPE-TREF></SW-COMPONENT-PROTOTYPE></COMPONENTS></COMPOSITION-SW-COMPONENT-TYPE><SYSTEM>"));

            // Pairs each system with the code it must produce: 9 for the ECU configuration and 10
            // for the circular composition.
            foreach (var (system, code) in new[] { (inEcuConfiguration, 9), (circular, 10) })
            {
                // The single "ok" line answers the error message, since no dialog input is ever
                // read.
                var output = WithConsole("ok\n", () => Part.CreateSystemExtract((object)system));

                Assert.Contains($"Error: SystemExtract 95.800.{code}", output);
                Assert.DoesNotContain(DialogTitle, output);
                Assert.Equal($"SystemExtract 95.800.{code}", Assert.Throws<ArgumentException>(() => ExtractEcu1(system)).Message);
            }
        }

        /// <summary>
        /// One dialog session makes three OK attempts. The first uses a path in a folder that does
        /// not exist. The second unticks both ECUs after browsing, with the unmapped components
        /// off. The third turns the unmapped components on and succeeds.
        /// </summary>
        [Fact]
        public void TheDialogNeedsAValidPathAndAnEcuOrTheUnmappedComponents()
        {
            // The path has no extension; the browse step below types its file name plus ".txt",
            // and the browse dialog starts in Folder, taken from the quoted path.
            var file = NewPath();

            // The browse command starts in the folder of a path pasted in quotes.
            var output = WithConsole(
                $"FilePath={Folder}/missing/extract\nExportOtherSwcs=false\nok\n" +
                $"FilePath=\"{Folder}/pasted.arxml\"\nBtnTargetFile_Click_Command\n{Path.GetFileName(file)}.txt\nEcuList 1\nEcuList 2\nok\n" +
                "ExportOtherSwcs=true\nok\n",
                () => Part.CreateSystemExtract((object)LoadDemo()));

            // The two refusals are the missing folder and the empty ECU choice with
            // ExportOtherSwcs=false.
            Assert.Equal(2, Regex.Matches(output, "OK not possible").Count);
            // The path chosen with the browse command gets ".arxml" appended to its other extension.
            Assert.True(File.Exists(file + ".txt.arxml"));
            // This is the same summary as the null ECU list in the API test, so the export ran
            // with no ECU chosen.
            Assert.Contains("SystemExtract 95.800.4: without; ; with", output);
        }

        [Fact]
        public void AnExistingFileIsOverwrittenOnlyAfterYes()
        {
            var system = LoadDemo();
            var file = NewPath() + ".arxml";
            File.WriteAllText(file, "old");

            // OK meets the existing file and No declines, so the dialog opens again and cancel
            // ends it. That gives two headings, and the file keeps its old text.
            var output = WithConsole($"FilePath={file}\nok\nNo\ncancel\n", () => Part.CreateSystemExtract((object)system));

            Assert.Equal(2, Regex.Matches(output, DialogTitle).Count);
            Assert.Contains("Info: SystemExtract 95.800.5", output);
            Assert.Equal("old", File.ReadAllText(file));

            // This time the question is answered Yes, so the old text is replaced by an extract.
            WithConsole($"FilePath={file}\nok\nYes\n", () => Part.CreateSystemExtract((object)system));
            Assert.Contains("SYSTEM_EXTRACT", File.ReadAllText(file));
        }

        /// <summary>
        /// Eleven exports of one model file save the dialog choices. A later dialog for that model
        /// shows the newest path, the Ecu2 untick and ten recent paths. A freshly loaded demo shows
        /// an empty path and the default ticks.
        /// </summary>
        [Fact]
        public void SavedChoicesComeBackForTheSameSystemOnly()
        {
            var model = DemoFile();
            // Eleven distinct paths are one more than the remembered list shows, so the oldest,
            // paths[0], must drop out.
            var paths = Enumerable.Range(1, 11).Select(i => NewPath("recent") + ".arxml").ToArray();
            // Only the first run unticks Ecu2. Ecu2 is still unticked at the end, so every later
            // run must have reopened with the saved choice.
            for (var i = 0; i < paths.Length; i++)
                WithConsole($"FilePath={paths[i]}\n{(i == 0 ? "EcuList 2\n" : "")}ok\n", () => Part.CreateSystemExtract((object)Load(model)));

            // Each dialog is only viewed and cancelled, and its lines are compared whole, so the
            // exact spacing of the printed lines matters.
            var sameSystem = WithConsole("cancel\n", () => Part.CreateSystemExtract((object)Load(model))).Split('\n');
            var otherSystem = WithConsole("cancel\n", () => Part.CreateSystemExtract((object)LoadDemo())).Split('\n');

            Assert.Contains($"FilePath = {paths[10]}", sameSystem);
            Assert.Contains("  2 [ ] Ecu2  (/Demo/Ecu2)", sameSystem);
            // The ten most recent paths, the newest first.
            Assert.Contains("LastUsedFilePaths = " + string.Join(", ", paths.Reverse().Take(10)), sameSystem);
            // This system was never exported, so its path is empty and Ecu2 is ticked by default.
            Assert.Contains("FilePath = ", otherSystem);
            Assert.Contains("  2 [x] Ecu2  (/Demo/Ecu2)", otherSystem);
        }

        /// <summary>
        /// Adds a bus, a frame, a channel and a triggering used only by Ecu2, plus two gateways and
        /// an NM config covering both ECUs. The Ecu1 extract must keep only the elements and
        /// sub-elements that reach Ecu1.
        /// </summary>
        [Fact]
        public void FibexElementsAreKeptOnlyForTheExportedEcus()
        {
            // One NM ECU per demo ECU and a cluster with a node for each of them; only the Ecu1
            // share should remain.
            var nmConfig = "<NM-CONFIG><SHORT-NAME>Nm</SHORT-NAME><NM-IF-ECUS>" +
                "<NM-ECU><SHORT-NAME>NmEcu1</SHORT-NAME><ECU-INSTANCE-REF DEST=\"ECU-INSTANCE\">/Demo/Ecu1</ECU-INSTANCE-REF></NM-ECU>" +
                "<NM-ECU><SHORT-NAME>NmEcu2</SHORT-NAME><ECU-INSTANCE-REF DEST=\"ECU-INSTANCE\">/Demo/Ecu2</ECU-INSTANCE-REF></NM-ECU>" +
                "</NM-IF-ECUS><NM-CLUSTERS><CAN-NM-CLUSTER><SHORT-NAME>NmCluster</SHORT-NAME><NM-NODES>" +
                "<CAN-NM-NODE><SHORT-NAME>Node1</SHORT-NAME><NM-IF-ECU-REF DEST=\"NM-ECU\">/Demo/Nm/NmEcu1</NM-IF-ECU-REF></CAN-NM-NODE>" +
                "<CAN-NM-NODE><SHORT-NAME>Node2</SHORT-NAME><NM-IF-ECU-REF DEST=\"NM-ECU\">/Demo/Nm/NmEcu2</NM-IF-ECU-REF></CAN-NM-NODE>" +
                "</NM-NODES></CAN-NM-CLUSTER></NM-CLUSTERS></NM-CONFIG>";
            // The first two edits add an Ecu2 triggering and channel to the existing cluster; the
            // third adds a whole cluster, frame, gateways and the NM config, which the fourth
            // lists as FIBEX elements.
            var system = LoadDemo(
                ("</FRAME-TRIGGERINGS>", "<CAN-FRAME-TRIGGERING><SHORT-NAME>Ecu2FrameTriggering</SHORT-NAME>" +
                    "<FRAME-PORT-REFS DEST=\"FRAME-PORT\">/Demo/Ecu2/Conn/FramePort</FRAME-PORT-REFS><FRAME-REF DEST=\"CAN-FRAME\">/Demo/Ecu2Frame</FRAME-REF></CAN-FRAME-TRIGGERING></FRAME-TRIGGERINGS>"),
                ("</PHYSICAL-CHANNELS>", $"<CAN-PHYSICAL-CHANNEL><SHORT-NAME>Channel2</SHORT-NAME><COMM-CONNECTORS>{ConnectorRef("Ecu2")}</COMM-CONNECTORS></CAN-PHYSICAL-CHANNEL></PHYSICAL-CHANNELS>"),
                ("<SYSTEM>", "<CAN-CLUSTER><SHORT-NAME>Ecu2Bus</SHORT-NAME><PHYSICAL-CHANNELS><CAN-PHYSICAL-CHANNEL><SHORT-NAME>Only2</SHORT-NAME>" +
                    $"<COMM-CONNECTORS>{ConnectorRef("Ecu2")}</COMM-CONNECTORS></CAN-PHYSICAL-CHANNEL></PHYSICAL-CHANNELS></CAN-CLUSTER>" +
                    "<CAN-FRAME><SHORT-NAME>Ecu2Frame</SHORT-NAME></CAN-FRAME>" +
                    "<GATEWAY><SHORT-NAME>Gateway1</SHORT-NAME><ECU-REF DEST=\"ECU-INSTANCE\">/Demo/Ecu1</ECU-REF></GATEWAY>" +
                    "<GATEWAY><SHORT-NAME>Gateway2</SHORT-NAME><ECU-REF DEST=\"ECU-INSTANCE\">/Demo/Ecu2</ECU-REF></GATEWAY>" +
                    nmConfig + "<SYSTEM>"),
                ("</FIBEX-ELEMENTS>", FibexRef("CAN-CLUSTER", "/Demo/Ecu2Bus") + FibexRef("CAN-FRAME", "/Demo/Ecu2Frame") + FibexRef("GATEWAY", "/Demo/Gateway1") +
                    FibexRef("GATEWAY", "/Demo/Gateway2") + FibexRef("NM-CONFIG", "/Demo/Nm") + "</FIBEX-ELEMENTS>"));

            var xml = ExtractEcu1(system);

            // Ecu2Bus, Ecu2Frame and Gateway2 are dropped. The copied CanBus, Gateway1 and Nm live
            // in SystemExtract, while the frame, PDU and signal keep their original paths.
            Assert.Equal(new[] { "/Demo/Ecu1", "/Demo/SystemExtract/CanBus", "/Demo/SpeedFrame", "/Demo/SpeedPdu", "/Demo/SpeedSignal", "/Demo/SystemExtract/Gateway1", "/Demo/SystemExtract/Nm" },
                Refs(xml, "FIBEX-ELEMENT-REF"));
            // The channel stays while one connector of an exported ECU does; the triggering likewise with its ports.
            var cluster = Element(xml, "CAN-CLUSTER", "CanBus");
            Assert.Equal(new[] { "Channel" }, Names(cluster, "CAN-PHYSICAL-CHANNEL"));
            Assert.Equal(new[] { "/Demo/Ecu1/Conn" }, Refs(cluster, "COMMUNICATION-CONNECTOR-REF"));
            Assert.Equal(new[] { "SpeedFrameTriggering" }, Names(cluster, "CAN-FRAME-TRIGGERING"));
            Assert.Equal(new[] { "/Demo/Ecu1/Conn/FramePort" }, Refs(cluster, "FRAME-PORT-REFS"));
            Assert.Equal(new[] { "/Demo/Ecu1" }, Refs(Element(xml, "GATEWAY", "Gateway1"), "ECU-REF"));
            var nm = Element(xml, "NM-CONFIG", "Nm");
            // Only NmEcu1 remains, and its node reference is rewritten to point into the copied NM
            // config.
            Assert.Equal(new[] { "NmEcu1" }, Names(nm, "NM-ECU"));
            Assert.Equal(new[] { "/Demo/SystemExtract/Nm/NmEcu1" }, Refs(nm, "NM-IF-ECU-REF"));
        }

        /// <summary>
        /// Gives the assembly connection an interface mapping from SpeedInterface to a new
        /// DisplayInterface, and adds an unused Temperature to SpeedInterface. The Ecu1 extract
        /// delegates the provider outward, so the copy of SpeedInterface is reduced to what the
        /// display uses and takes its names.
        /// </summary>
        [Fact]
        public void DelegatedInterfacesAreReducedAndRenamedElementsMapped()
        {
            // Matches the target of the display-side signal mapping across a line break of the
            // demo file, so its whitespace must equal the file's; the last edit below retargets it
            // to Velocity.
            const string displayTarget = "SpeedIn</CONTEXT-PORT-REF>\n                      <TARGET-DATA-PROTOTYPE-REF DEST=\"VARIABLE-DATA-PROTOTYPE\">/Demo/SpeedInterface/Speed<";
            var edits = MappedConnection(DataMapping("SpeedInterface/Speed", "DisplayInterface/Velocity")).Concat(new[] {
                ("<VARIABLE-DATA-PROTOTYPE><SHORT-NAME>Speed</SHORT-NAME></VARIABLE-DATA-PROTOTYPE>",
                    "<VARIABLE-DATA-PROTOTYPE><SHORT-NAME>Speed</SHORT-NAME></VARIABLE-DATA-PROTOTYPE><VARIABLE-DATA-PROTOTYPE><SHORT-NAME>Temperature</SHORT-NAME></VARIABLE-DATA-PROTOTYPE>"),
                ("<SYSTEM>", "<SENDER-RECEIVER-INTERFACE><SHORT-NAME>DisplayInterface</SHORT-NAME><DATA-ELEMENTS><VARIABLE-DATA-PROTOTYPE><SHORT-NAME>Velocity</SHORT-NAME></VARIABLE-DATA-PROTOTYPE></DATA-ELEMENTS></SENDER-RECEIVER-INTERFACE><SYSTEM>"),
                ("<REQUIRED-INTERFACE-TREF DEST=\"SENDER-RECEIVER-INTERFACE\">/Demo/SpeedInterface<", "<REQUIRED-INTERFACE-TREF DEST=\"SENDER-RECEIVER-INTERFACE\">/Demo/DisplayInterface<"),
                (displayTarget, displayTarget.Replace("SpeedInterface/Speed", "DisplayInterface/Velocity")) }).ToArray();
            var system = LoadDemo(edits);

            var xml = ExtractEcu1(system);

            var extract = Element(xml, "AR-PACKAGE", "SystemExtract");
            var reduced = Element(extract, "SENDER-RECEIVER-INTERFACE", "SpeedInterface");
            // Temperature is dropped and Speed reappears under the display name Velocity.
            Assert.Equal(new[] { "Velocity" }, Names(reduced, "VARIABLE-DATA-PROTOTYPE"));
            Assert.Equal(new[] { "/Demo/SystemExtract/SpeedInterface" }, Refs(Element(extract, "P-PORT-PROTOTYPE", "SpeedOut"), "PROVIDED-INTERFACE-TREF"));
            // The mapping is copied into a generated set under a generated name. Its first side
            // keeps the original Speed, and its second side points at the renamed element in the
            // copy.
            var mapping = Element(Element(extract, "PORT-INTERFACE-MAPPING-SET", "PortInterfaceMappingSet"), "VARIABLE-AND-PARAMETER-INTERFACE-MAPPING", "VariableAndParameterInterfaceMapping");
            Assert.Equal(new[] { "/Demo/SpeedInterface/Speed" }, Refs(mapping, "FIRST-DATA-PROTOTYPE-REF"));
            Assert.Equal(new[] { "/Demo/SystemExtract/SpeedInterface/Velocity" }, Refs(mapping, "SECOND-DATA-PROTOTYPE-REF"));
            Assert.Equal(new[] { "/Demo/SystemExtract/PortInterfaceMappingSet/VariableAndParameterInterfaceMapping" }, Refs(Element(extract, "DELEGATION-SW-CONNECTOR", "DelegationSwConnector"), "MAPPING-REF"));
            // The display-side signal mapping follows the rename to Velocity.
            Assert.Equal("/Demo/SystemExtract/SpeedInterface/Velocity", Refs(xml.Descendants("SENDER-RECEIVER-TO-SIGNAL-MAPPING").Last(), "TARGET-DATA-PROTOTYPE-REF").Single());

            // A new name that the reduced interface already holds gets a suffix, and the signal mapping follows the renamed element.
            var taken = ExtractEcu1(LoadDemo(edits.Concat(new[] { ("Temperature", "Velocity"),
                ("<SHORT-NAME>DisplayInterface</SHORT-NAME><DATA-ELEMENTS>", "<SHORT-NAME>DisplayInterface</SHORT-NAME><DATA-ELEMENTS><VARIABLE-DATA-PROTOTYPE><SHORT-NAME>Extra</SHORT-NAME></VARIABLE-DATA-PROTOTYPE>"),
                ("</DATA-PROTOTYPE-MAPPING></DATA-MAPPINGS>", "</DATA-PROTOTYPE-MAPPING>" + DataMapping("SpeedInterface/Velocity", "DisplayInterface/Extra") + "</DATA-MAPPINGS>") }).ToArray()));
            // Temperature becomes Velocity in the source and is mapped to the new Extra. Velocity
            // is therefore already taken when Speed is renamed, and Speed ends up as Velocity1.
            Assert.Equal("/Demo/SystemExtract/SpeedInterface/Velocity1", Refs(taken.Descendants("SENDER-RECEIVER-TO-SIGNAL-MAPPING").Last(), "TARGET-DATA-PROTOTYPE-REF").Single());

            // A mapping between ports of the same interface passes every element on under its own name.
            var same = ExtractEcu1(LoadDemo(MappedConnection(DataMapping("SpeedInterface/Speed", "SpeedInterface/Speed"))));
            // With SpeedInterface on both sides nothing is renamed, and the delegation ends at the
            // new outer port SpeedOut of Vehicle.
            Assert.Equal(new[] { "/Demo/SystemExtract/Vehicle/SpeedOut" }, Refs(same, "OUTER-PORT-REF"));
        }

        /// <summary>
        /// Uses the Nested model, whose display requires SpeedAndTemperature. In the Ecu1 extract
        /// the outer port of Sensors loses Temperature. The requester needs it, so its connection
        /// is rerouted through Vehicle, unless it was narrowed to Speed.
        /// </summary>
        [Fact]
        public void AnAssemblyIsReroutedWhenItsProviderLostWhatTheRequesterUses()
        {
            // Matches the display's required interface, so the second load can switch it to an
            // interface holding only Speed.
            const string displayInterface = "<REQUIRED-INTERFACE-TREF DEST=\"SENDER-RECEIVER-INTERFACE\">/Nested/SpeedAndTemperature<";
            var rerouted = ExtractEcu1(Load(ModelFile("Data/Nested.arxml"), "/Nested/NestedSystem"));
            var kept = ExtractEcu1(Load(ModelFile("Data/Nested.arxml", (displayInterface, displayInterface.Replace("SpeedAndTemperature", "Speed"))), "/Nested/NestedSystem"));

            // Without Thermo the outer port of Sensors provides only what Sensor does.
            var reduced = Element(Element(rerouted, "AR-PACKAGE", "SystemExtract"), "SENDER-RECEIVER-INTERFACE", "SpeedAndTemperature");
            Assert.Equal(new[] { "Speed" }, Names(reduced, "VARIABLE-DATA-PROTOTYPE"));
            var vehicle = Element(rerouted, "COMPOSITION-SW-COMPONENT-TYPE", "Vehicle");
            // With no assembly connector left, both ends connect through the new delegation ports
            // In and Out of Vehicle.
            Assert.Empty(vehicle.Descendants("ASSEMBLY-SW-CONNECTOR"));
            Assert.Equal(new[] { "/Nested/SystemExtract/Vehicle/In", "/Nested/SystemExtract/Vehicle/Out" }, Refs(vehicle, "OUTER-PORT-REF").OrderBy(r => r));
            // A requester that needs only what is left stays connected.
            Assert.Equal(new[] { "Wire" }, Names(Element(kept, "COMPOSITION-SW-COMPONENT-TYPE", "Vehicle"), "ASSEMBLY-SW-CONNECTOR"));
        }

        /// <summary>
        /// Adds a clustering, a separation, an implementation mapping, an ECU mapping and a signal
        /// path. After an Ecu1 extract, only the clustering of the kept Sensor remains, and its
        /// reference is moved into the copied composition.
        /// </summary>
        [Fact]
        public void MappingsAndConstraintsOfRemovedComponentsAreRemoved()
        {
            // The signal path names the SpeedIn port of Display, which is not on Ecu1, so the
            // whole common signal path must go.
            var displaySignal = $"<VARIABLE-DATA-PROTOTYPE-IN-SYSTEM-INSTANCE-REF>{RootRef}<CONTEXT-COMPONENT-REF DEST=\"SW-COMPONENT-PROTOTYPE\">/Demo/Vehicle/Display</CONTEXT-COMPONENT-REF>" +
                "<CONTEXT-PORT-REF DEST=\"R-PORT-PROTOTYPE\">/Demo/DisplayType/SpeedIn</CONTEXT-PORT-REF><TARGET-DATA-PROTOTYPE-REF DEST=\"VARIABLE-DATA-PROTOTYPE\">/Demo/SpeedInterface/Speed</TARGET-DATA-PROTOTYPE-REF></VARIABLE-DATA-PROTOTYPE-IN-SYSTEM-INSTANCE-REF>";
            var system = LoadDemo(("</DATA-MAPPINGS>", "</DATA-MAPPINGS><MAPPING-CONSTRAINTS>" +
                $"<COMPONENT-CLUSTERING><SHORT-NAME>KeepSensor</SHORT-NAME><CLUSTERED-COMPONENT-IREFS>{ComponentIref("Sensor")}</CLUSTERED-COMPONENT-IREFS></COMPONENT-CLUSTERING>" +
                $"<COMPONENT-SEPARATION><SHORT-NAME>SeparateDisplay</SHORT-NAME><SEPARATED-COMPONENT-IREFS>{ComponentIref("Display")}</SEPARATED-COMPONENT-IREFS></COMPONENT-SEPARATION></MAPPING-CONSTRAINTS>" +
                $"<SW-IMPL-MAPPINGS><SWC-TO-IMPL-MAPPING><SHORT-NAME>DisplayImplementation</SHORT-NAME><COMPONENT-IREFS>{ComponentIref("Display")}</COMPONENT-IREFS></SWC-TO-IMPL-MAPPING></SW-IMPL-MAPPINGS>" +
                "<ECU-RESOURCE-MAPPINGS><ECU-MAPPING><SHORT-NAME>Ecu2Resources</SHORT-NAME><ECU-INSTANCE-REF DEST=\"ECU-INSTANCE\">/Demo/Ecu2</ECU-INSTANCE-REF></ECU-MAPPING></ECU-RESOURCE-MAPPINGS>" +
                $"<SIGNAL-PATH-CONSTRAINTS><COMMON-SIGNAL-PATH><SIGNALS><SWC-TO-SWC-SIGNAL><DATA-ELEMENT-IREFS>{displaySignal}</DATA-ELEMENT-IREFS></SWC-TO-SWC-SIGNAL></SIGNALS></COMMON-SIGNAL-PATH></SIGNAL-PATH-CONSTRAINTS>"));

            var xml = ExtractEcu1(system);

            Assert.Equal(new[] { "/Demo/SystemExtract/Vehicle/Sensor" }, Refs(Element(xml, "COMPONENT-CLUSTERING", "KeepSensor"), "TARGET-COMPONENT-REF"));
            // Separation, implementation mapping and signal path name Display, and the ECU mapping
            // names Ecu2, so none of them survives.
            foreach (var removed in new[] { "COMPONENT-SEPARATION", "SWC-TO-IMPL-MAPPING", "ECU-MAPPING", "COMMON-SIGNAL-PATH" })
                Assert.Empty(xml.Descendants(removed));
        }

        [Fact]
        public void CopiesGetUniqueNamesInTheirPackages()
        {
            // Takes the CAN-CLUSTER element of the demo text across lines, from the first opening
            // tag to the last closing tag.
            var cluster = Regex.Match(File.ReadAllText("Demo.arxml"), "<CAN-CLUSTER>.*</CAN-CLUSTER>", RegexOptions.Singleline).Value;
            // The edits remove the cluster, redirect its references to /Demo/Net/CanBus, and add
            // package Net holding it. The third pattern contains the demo's own line break and
            // indentation.
            var system = LoadDemo((cluster, ""), ("/Demo/CanBus", "/Demo/Net/CanBus"),
                ("</ELEMENTS>\n    </AR-PACKAGE>", $"</ELEMENTS><AR-PACKAGES><AR-PACKAGE><SHORT-NAME>Net</SHORT-NAME><ELEMENTS>{cluster}</ELEMENTS></AR-PACKAGE></AR-PACKAGES></AR-PACKAGE>"));

            var first = ExtractEcu1(system);
            // Both extracts run on the same loaded system, so the second one meets the copies of
            // the first and must choose new names.
            var second = ExtractEcu1(system);

            // A copy whose package lies in a package with a clone package stays beside its original.
            Assert.Contains("/Demo/Net/CanBus_1", Refs(first, "FIBEX-ELEMENT-REF"));
            Assert.Contains("/Demo/Net/CanBus_2", Refs(second, "FIBEX-ELEMENT-REF"));
            // SystemExtract exists after the first run, so the second extract package becomes
            // SystemExtract_1.
            Assert.Equal(new[] { "DemoSystem" }, Names(Element(second, "AR-PACKAGE", "SystemExtract_1"), "SYSTEM"));
        }

        /// <summary>
        /// A broken ECU reference raises warnings. YesToAll lets the export go on without asking
        /// again. Cancel stops the export and leaves no file.
        /// </summary>
        [Fact]
        public void WarningsGoOnSilenceTheSystemOrCancel()
        {
            // The second argument is the console input, and YesToAll answers the first warning
            // prompt.
            ExtractEcu1(LoadDemo((Ecu1Ref, MissingEcu1)), "YesToAll\n");

            // The broken reference is warned about twice, but only one prompt offers
            // OK/YesToAll/Cancel, so the second warning is printed without asking.
            Assert.Equal(2, Regex.Matches(Output, "Warning: SystemExtract 95.800.8: SensorOnEcu1 .*; EcuInstanceRef; The target '/Demo/Missing' \\(ECU-INSTANCE\\) was not found").Count);
            Assert.Single(Regex.Matches(Output, "OK/YesToAll/Cancel"));

            var system = LoadDemo((Ecu1Ref, MissingEcu1));
            var file = NewPath() + ".arxml";
            // Cancel at the first warning aborts the API call with 95.800.5, after only one prompt
            // and without writing the file.
            WithConsole("Cancel\n", () => Assert.Equal("SystemExtract 95.800.5",
                Assert.ThrowsAny<Exception>(() => Part.CreateSystemExtract(system, Ecus(system, "Ecu1"), false, file, ArSchemas.AUTOSAR_4_3_0)).Message));
            Assert.Single(Regex.Matches(Output, "OK/YesToAll/Cancel"));
            Assert.False(File.Exists(file));
        }
    }
}

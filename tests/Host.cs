using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes;
using torneTec.SystemDesk.Components.DialogManager;
using torneTec.SystemDesk.Components.DialogManager.ExportedTypes;
using torneTec.SystemDesk.Components.SystemExtract;
using torneTec.SystemDesk.Components.SystemExtract.ExportedTypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemExtract.Tests
{
    /// <summary>Plays the host: the serializer, the console dialog manager and the loaded component.</summary>
    internal static class Host
    {
        public static readonly AutosarSerializer Serializer = new AutosarSerializer();
        public static readonly string Folder = Directory.CreateTempSubdirectory("system-extract-tests").FullName;

        static Host()
        {
            // The saved dialog choices go to this run's own folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Folder, true);
            ServiceProvider.Register<IAutosarSerializer>(Serializer);
            ServiceProvider.Register<IDialogManager>(new ConsoleDialogManager());
            new SystemExtractComponent().Load();
        }

        public static SystemExtractPart Part => (SystemExtractPart)ServiceProvider.TryGetService<ICreateSystemExtracts>();

        public static string NewPath(string name = "extract") => Path.Combine(Folder, name + "-" + Guid.NewGuid().ToString("N")[..8]);

        /// <summary>Writes the demo model with the given text replacements to a new file.</summary>
        public static string DemoFile(params (string From, string To)[] edits) => ModelFile("Demo.arxml", edits);

        /// <summary>Writes a model with the given text replacements to a new file.</summary>
        public static string ModelFile(string model, params (string From, string To)[] edits)
        {
            var text = File.ReadAllText(model);
            foreach (var (from, to) in edits)
            {
                Assert.Contains(from, text);
                text = text.Replace(from, to);
            }
            var file = NewPath("Model") + ".arxml";
            File.WriteAllText(file, text);
            return file;
        }

        public static ISystem Load(string file, string system = "/Demo/DemoSystem") => (ISystem)Serializer.Import(file).FindByPath(system);

        public static ISystem LoadDemo(params (string From, string To)[] edits) => Load(DemoFile(edits));

        public static IList<IEcuInstance> Ecus(ISystem system, params string[] names) =>
            system.FibexElements.Select(e => e.FibexElementRef.Value).OfType<IEcuInstance>().Where(ecu => names.Contains(ecu.ShortName.Value)).ToList();

        /// <summary>What the last run with the console printed.</summary>
        public static string Output { get; private set; }

        /// <summary>The API form for the first ECU of the demo.</summary>
        public static XDocument ExtractEcu1(ISystem system, string input = "")
        {
            var file = NewPath() + ".arxml";
            WithConsole(input, () => Part.CreateSystemExtract(system, Ecus(system, "Ecu1"), false, file, ArSchemas.AUTOSAR_4_3_0));
            return XDocument.Load(file);
        }

        /// <summary>Runs the action with the given lines on standard input and returns what it printed.</summary>
        public static string WithConsole(string input, Action action)
        {
            var (oldIn, oldOut) = (Console.In, Console.Out);
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return Output = output.ToString();
        }

        /// <summary>The short names of the elements with the given tag.</summary>
        public static string[] Names(XContainer xml, string tag) =>
            xml.Descendants(tag).Select(e => e.Element("SHORT-NAME")?.Value).ToArray();

        /// <summary>The targets of the references with the given tag.</summary>
        public static string[] Refs(XContainer xml, string tag) => xml.Descendants(tag).Select(e => e.Value).ToArray();

        public static XElement Element(XContainer xml, string tag, string name) =>
            xml.Descendants(tag).Single(e => e.Element("SHORT-NAME")?.Value == name);
    }
}

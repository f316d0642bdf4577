// The host's part: loads a model, registers the console dialog manager and the serializer, starts the
// System Extract component and creates a system extract of one System, with the dialog or (--out) without.
using System;
using System.Linq;
using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes;
using torneTec.SystemDesk.Components.DialogManager;
using torneTec.SystemDesk.Components.DialogManager.ExportedTypes;
using torneTec.SystemDesk.Components.SystemExtract;
using torneTec.SystemDesk.Components.SystemExtract.ExportedTypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: MODEL.arxml /SYSTEM/PATH [--ecus A,B] [--unmapped] [--schema NAME] [--out FILE]");
    return 2;
}
// Returns the argument after the first occurrence of name, or null when name is absent or is the
// last argument, so a trailing --out with no file name takes the dialog path below.
string Option(string name) => Array.IndexOf(args, name) is var i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;

var serializer = new AutosarSerializer();
ServiceProvider.Register<IAutosarSerializer>(serializer);
ServiceProvider.Register<IDialogManager>(new ConsoleDialogManager());
var project = serializer.Import(args[0]);
new SystemExtractComponent().Load();

// A missing element and an element that is not a System both fail this pattern, and the run ends
// with exit code 2.
if (project.FindByPath(args[1]) is not ISystem system)
{
    Console.Error.WriteLine($"No System at {args[1]}");
    return 2;
}
var extracts = ServiceProvider.TryGetService<ICreateSystemExtracts>();
var outFile = Option("--out");
if (outFile == null)
{
    extracts.CreateSystemExtract(system);
    return 0;
}

// Without --ecus the list is empty and no ECU is chosen. Names are matched exactly against ECU
// short names, and names with no match are dropped without notice.
var ecuNames = (Option("--ecus") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
var ecus = system.FibexElements.Select(e => e.FibexElementRef.Value).OfType<IEcuInstance>()
    .Where(ecu => ecuNames.Contains(ecu.ShortName.Value)).ToList();
// Without --schema, the first schema the serializer lists is used.
var schema = Option("--schema") is string name ? serializer.ParseSchemaString(name) : serializer.GetSupportedExportSchemas()[0];
try
{
    ((SystemExtractPart)extracts).CreateSystemExtract(system, ecus, args.Contains("--unmapped"), outFile, schema);
    return 0;
}
catch (Exception e)
{
    // Export failures print only the message and exit with 1, which keeps them apart from the code
    // 2 used for bad arguments.
    Console.Error.WriteLine(e.Message);
    return 1;
}

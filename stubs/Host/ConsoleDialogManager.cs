// Stand-in for the SystemDesk host: a dialog manager that shows dialogs on the console.

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using torneTec.SystemDesk.Components.DialogManager.ExportedTypes;
using torneTec.SystemDesk.GuiFoundation.Helper.Dialogs;
using torneTec.SystemDesk.GuiFoundation.Helper.Dialogs.PersistentFile;
using torneTec.SystemDesk.GuiFoundation.ViewModels.Dialogs;

namespace torneTec.SystemDesk.Components.DialogManager;

/// <summary>
/// Runs dialogs on the console. ShowDialog prints every public non-indexed property not in Hidden,
/// found anew by reflection each time. It then handles one input line at a time and prints the
/// state again after each accepted change, until ok, cancel or the end of input. ShowSaveFileDialog
/// reads a single name and adds DefaultExt when AddExtension is set and the name has no extension.
/// It resolves the name against InitialDirectory, or the current folder if none is given, and fails
/// when CheckPathExists is set and that folder is missing.
/// </summary>
public class ConsoleDialogManager : IDialogManager
{
    // Base view model members that are not shown.
    private static readonly string[] Hidden =
    {
        "OkCommand", "DialogTitle", "MainModuleNumber", "SubModuleNumber", "ContextId", "DialogWidth", "DialogMinWidth", "DialogHeight",
    };

    // Reads lines: "Property=value" sets a property, "ListProperty N" toggles item N, a command's name runs it,
    // "ok" closes with true when the OK command can execute, "cancel" or the end of input closes with false.
    public bool? ShowDialog(BaseViewModel viewModel)
    {
        Console.WriteLine($"== {viewModel.DialogTitle} ==");
        WriteState(viewModel);
        for (string line; (line = Console.In.ReadLine()?.Trim()) != null;)
        {
            string[] words = line.Split('=', ' ');
            PropertyInfo property = Properties(viewModel).FirstOrDefault(p => p.Name == words[0].Trim());
            object value = property?.GetValue(viewModel);
            if (line == "cancel")
            {
                return false;
            }
            if (line == "ok")
            {
                if (viewModel.OkCommand.CanExecute(null))
                {
                    return true;
                }
                Console.WriteLine("OK not possible: the input is not complete or not valid");
                continue;
            }
            if (property?.SetMethod?.IsPublic == true && line.Contains('='))
            {
                string text = line.Substring(line.IndexOf('=') + 1);
                property.SetValue(viewModel, property.PropertyType == typeof(bool) ? bool.Parse(text) : text);
            }
            else if (value is ICommand command && words.Length == 1)
            {
                command.Execute(null);
            }
            else if (value is IEnumerable items && words.Length == 2 && int.TryParse(words[1], out int index)
                && items.Cast<object>().ElementAtOrDefault(index - 1) is object item)
            {
                PropertyInfo selected = item.GetType().GetProperty("IsSelected");
                selected.SetValue(item, !(bool)selected.GetValue(item));
            }
            else
            {
                Console.WriteLine($"Not understood: '{line}'. Use Property=value, ListProperty N, a command's name, ok or cancel.");
                continue;
            }
            WriteState(viewModel);
        }
        return false;
    }

    // Asks for a file name; an empty line or the end of input cancels.
    public SaveFileDialogResult ShowSaveFileDialog(PersistentFileDialogCategories category, SaveFileDialogConfiguration configuration)
    {
        Console.WriteLine("Save file name:");
        string name = Console.In.ReadLine()?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            return new SaveFileDialogResult();
        }
        if (configuration.AddExtension && !Path.HasExtension(name))
        {
            name += configuration.DefaultExt;
        }
        name = Path.GetFullPath(name, string.IsNullOrEmpty(configuration.InitialDirectory) ? Directory.GetCurrentDirectory() : configuration.InitialDirectory);
        if (configuration.CheckPathExists && !Directory.Exists(Path.GetDirectoryName(name)))
        {
            Console.WriteLine($"The folder of '{name}' does not exist.");
            return new SaveFileDialogResult();
        }
        return new SaveFileDialogResult { Result = true, FileName = name };
    }

    private static PropertyInfo[] Properties(BaseViewModel viewModel) =>
        viewModel.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && !Hidden.Contains(p.Name)).ToArray();

    // Lists the properties; collections of items with Name and IsSelected as numbered items, commands by name.
    private static void WriteState(BaseViewModel viewModel)
    {
        foreach (PropertyInfo property in Properties(viewModel))
        {
            object value = property.GetValue(viewModel);
            if (value is ICommand)
            {
                Console.WriteLine($"command: {property.Name}");
            }
            else if (value is IEnumerable items && value is not string)
            {
                object[] list = items.Cast<object>().ToArray();
                if (list.Length > 0 && list[0].GetType().GetProperty("IsSelected") is PropertyInfo selected)
                {
                    Console.WriteLine($"{property.Name}:");
                    for (int i = 0; i < list.Length; i++)
                    {
                        string mark = (bool)selected.GetValue(list[i]) ? "x" : " ";
                        Console.WriteLine($"  {i + 1} [{mark}] {list[i].GetType().GetProperty("Name").GetValue(list[i])}");
                    }
                }
                else
                {
                    Console.WriteLine($"{property.Name} = {string.Join(", ", list)}");
                }
            }
            else
            {
                Console.WriteLine($"{property.Name} = {value}");
            }
        }
    }
}

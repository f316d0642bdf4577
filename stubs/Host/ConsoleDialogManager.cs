// Stand-in for the SystemDesk host: a dialog manager that shows dialogs on the console.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using torneTec.SystemDesk.Components.DialogManager.ExportedTypes;
using torneTec.SystemDesk.GuiFoundation.Helper.Dialogs;
using torneTec.SystemDesk.GuiFoundation.Helper.Dialogs.PersistentFile;
using torneTec.SystemDesk.GuiFoundation.ViewModels.Dialogs;

namespace torneTec.SystemDesk.Components.DialogManager;

public class ConsoleDialogManager : IDialogManager
{
    // Base view model members that are not shown.
    private static readonly HashSet<string> Hidden = new HashSet<string>
    {
        "OkCommand", "DialogTitle", "MainModuleNumber", "SubModuleNumber", "ContextId",
        "DialogWidth", "DialogMinWidth", "DialogHeight",
    };

    // Input: "Property=value", "ListProperty N" (toggles IsSelected of item N), a command name, "ok", "cancel".
    public bool? ShowDialog(BaseViewModel viewModel)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        string title = viewModel.DialogTitle;
        Console.WriteLine($"== {(string.IsNullOrEmpty(title) ? viewModel.GetType().Name : title)} ==");
        WriteState(viewModel);
        while (true)
        {
            string line = Console.In.ReadLine();
            if (line == null)
            {
                Console.WriteLine("(end of input: cancel)");
                return false;
            }

            string input = line.Trim();
            if (input.Length == 0)
            {
                continue;
            }

            if (input.Equals("cancel", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (input.Equals("ok", StringComparison.OrdinalIgnoreCase))
            {
                if (viewModel.OkCommand.CanExecute(null))
                {
                    return true;
                }

                Console.WriteLine("OK not possible: the input is not complete or not valid");
                continue;
            }

            bool changed;
            int equals = line.IndexOf('=');
            string[] words = input.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (equals > 0)
            {
                changed = SetProperty(viewModel, line.Substring(0, equals).Trim(), line.Substring(equals + 1));
            }
            else if (words.Length == 2 && int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
            {
                changed = ToggleItem(viewModel, words[0], index);
            }
            else if (words.Length == 1)
            {
                changed = RunCommand(viewModel, words[0]);
            }
            else
            {
                Console.WriteLine($"Unknown input '{input}'. Use Property=value, ListProperty N, a command name, ok or cancel.");
                changed = false;
            }

            if (changed)
            {
                WriteState(viewModel);
            }
        }
    }

    public SaveFileDialogResult ShowSaveFileDialog(PersistentFileDialogCategories category, SaveFileDialogConfiguration configuration)
    {
        SaveFileDialogConfiguration config = configuration ?? new SaveFileDialogConfiguration();
        Console.WriteLine("Save file name:");
        string name = Console.In.ReadLine()?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            return new SaveFileDialogResult { Result = false };
        }

        if (config.AddExtension && !string.IsNullOrEmpty(config.DefaultExt) && !Path.HasExtension(name))
        {
            name += config.DefaultExt.StartsWith(".", StringComparison.Ordinal) ? config.DefaultExt : "." + config.DefaultExt;
        }

        if (!Path.IsPathRooted(name) && !string.IsNullOrEmpty(config.InitialDirectory))
        {
            name = Path.Combine(config.InitialDirectory, name);
        }

        string fullName = Path.GetFullPath(name);
        string folder = Path.GetDirectoryName(fullName);
        if (config.CheckPathExists && !string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
        {
            Console.WriteLine($"The folder '{folder}' does not exist.");
            return new SaveFileDialogResult { Result = false };
        }

        return new SaveFileDialogResult { Result = true, FileName = fullName };
    }

    private static void WriteState(BaseViewModel viewModel)
    {
        foreach (PropertyInfo property in VisibleProperties(viewModel.GetType()))
        {
            object value;
            try
            {
                value = property.GetValue(viewModel);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{property.Name} = <error: {Inner(ex).Message}>");
                continue;
            }

            if (typeof(ICommand).IsAssignableFrom(property.PropertyType) || value is ICommand)
            {
                Console.WriteLine($"command: {property.Name}");
            }
            else if (value is IEnumerable collection && !(value is string))
            {
                List<object> items = collection.Cast<object>().ToList();
                if (items.Count > 0 && items.All(IsSelectable))
                {
                    Console.WriteLine($"{property.Name}:");
                    for (int i = 0; i < items.Count; i++)
                    {
                        string mark = Equals(FindProperty(items[i].GetType(), "IsSelected").GetValue(items[i]), true) ? "x" : " ";
                        Console.WriteLine($"  {i + 1} [{mark}] {Text(FindProperty(items[i].GetType(), "Name").GetValue(items[i]))}");
                    }
                }
                else
                {
                    Console.WriteLine($"{property.Name} = {(items.Count == 0 ? "(empty)" : string.Join(", ", items.Select(Text)))}");
                }
            }
            else
            {
                Console.WriteLine($"{property.Name} = {Text(value)}");
            }
        }
    }

    private static bool SetProperty(BaseViewModel viewModel, string name, string text)
    {
        PropertyInfo property = FindProperty(viewModel.GetType(), name);
        if (property == null)
        {
            Console.WriteLine($"Unknown property '{name}'.");
            return false;
        }

        if (property.SetMethod == null || !property.SetMethod.IsPublic)
        {
            Console.WriteLine($"Property '{property.Name}' is read-only.");
            return false;
        }

        object value;
        try
        {
            value = ConvertText(text, property.PropertyType);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"'{text}' is not a valid {property.PropertyType.Name} for {property.Name}: {ex.Message}");
            return false;
        }

        try
        {
            property.SetValue(viewModel, value);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Setting {property.Name} failed: {Inner(ex).Message}");
            return false;
        }
    }

    private static bool ToggleItem(BaseViewModel viewModel, string name, int index)
    {
        PropertyInfo property = VisibleProperties(viewModel.GetType()).FirstOrDefault(p => Matches(p, name));
        if (property == null)
        {
            Console.WriteLine($"Unknown property '{name}'.");
            return false;
        }

        if (!(property.GetValue(viewModel) is IEnumerable collection) || property.PropertyType == typeof(string))
        {
            Console.WriteLine($"'{property.Name}' is not a list.");
            return false;
        }

        List<object> items = collection.Cast<object>().ToList();
        if (index < 1 || index > items.Count)
        {
            Console.WriteLine($"'{property.Name}' has no item {index} (it has {items.Count}).");
            return false;
        }

        object item = items[index - 1];
        PropertyInfo selected = item == null ? null : FindProperty(item.GetType(), "IsSelected");
        if (selected == null || !selected.CanRead || selected.SetMethod == null || !selected.SetMethod.IsPublic
            || (selected.PropertyType != typeof(bool) && selected.PropertyType != typeof(bool?)))
        {
            Console.WriteLine($"Item {index} of '{property.Name}' cannot be selected.");
            return false;
        }

        try
        {
            selected.SetValue(item, !Equals(selected.GetValue(item), true));
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Selecting item {index} of '{property.Name}' failed: {Inner(ex).Message}");
            return false;
        }
    }

    private static bool RunCommand(BaseViewModel viewModel, string name)
    {
        PropertyInfo property = VisibleProperties(viewModel.GetType()).FirstOrDefault(p => Matches(p, name));
        if (property == null || !(property.GetValue(viewModel) is ICommand command))
        {
            Console.WriteLine($"Unknown input '{name}'. Use Property=value, ListProperty N, a command name, ok or cancel.");
            return false;
        }

        if (!command.CanExecute(null))
        {
            Console.WriteLine($"Command '{property.Name}' cannot run now.");
            return false;
        }

        try
        {
            command.Execute(null);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Command '{property.Name}' failed: {Inner(ex).Message}");
            return false;
        }
    }

    private static IEnumerable<PropertyInfo> VisibleProperties(Type type)
        => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetMethod.IsPublic && p.GetIndexParameters().Length == 0 && !Hidden.Contains(p.Name));

    // The public instance property of that name; an exact match wins over one that differs only in case.
    private static PropertyInfo FindProperty(Type type, string name)
    {
        PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && Matches(p, name)).ToArray();
        return properties.FirstOrDefault(p => p.Name == name) ?? properties.FirstOrDefault();
    }

    private static bool Matches(PropertyInfo property, string name)
        => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase);

    private static bool IsSelectable(object item)
        => item != null && FindProperty(item.GetType(), "Name")?.CanRead == true && FindProperty(item.GetType(), "IsSelected")?.CanRead == true;

    private static object ConvertText(string text, Type type)
    {
        Type underlying = Nullable.GetUnderlyingType(type);
        Type target = underlying ?? type;
        if (target == typeof(string) || target == typeof(object))
        {
            return text;
        }

        string trimmed = text.Trim();
        if (underlying != null && trimmed.Length == 0)
        {
            return null;
        }

        if (target == typeof(bool))
        {
            return bool.Parse(trimmed);
        }

        if (target.IsEnum)
        {
            return Enum.Parse(target, trimmed, true);
        }

        return Convert.ChangeType(trimmed, target, CultureInfo.InvariantCulture);
    }

    private static string Text(object value) => value == null ? "(null)" : Convert.ToString(value, CultureInfo.InvariantCulture);

    private static Exception Inner(Exception ex) => ex is TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex;
}

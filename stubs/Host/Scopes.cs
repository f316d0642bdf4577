// Stand-in for the SystemDesk host: user transactions, undo/redo tracking and settings saving.

using System;
using System.Configuration;
using torneTec.SystemDesk.Core.Enumerations;

namespace torneTec.SystemDesk.Core
{
    public static class UserTransactionManager
    {
        // A plain scope: there is no model to change.
        public static IDisposable CreateTransaction(string name, string text, UserTransactionType type, bool silent = false)
            => new EmptyScope();
    }

    public static class SettingsManager
    {
        public static bool TrySave(ApplicationSettingsBase settings)
        {
            try
            {
                settings.Save();
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Settings could not be saved: {ex.Message}");
                return false;
            }
        }
    }

    internal sealed class EmptyScope : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace torneTec.SystemDesk.Core.UndoRedo
{
    public static class UndoRedoManager
    {
        public static IDisposable IgnoreUndoRedoTracking() => new EmptyScope();
    }
}

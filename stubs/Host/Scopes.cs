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
            => new Scope(null);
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

    /// <summary>A disposable scope that runs an action, if any, when it ends.</summary>
    public sealed class Scope : IDisposable
    {
        private Action onDispose;

        public Scope(Action onDispose) => this.onDispose = onDispose;

        public void Dispose()
        {
            onDispose?.Invoke();
            onDispose = null;
        }
    }
}

namespace torneTec.SystemDesk.Core.UndoRedo
{
    public static class UndoRedoManager
    {
        public static IDisposable IgnoreUndoRedoTracking() => new Scope(null);
    }
}

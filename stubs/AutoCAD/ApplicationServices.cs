// Stand-in for AutoCAD's .NET API, which can't be had here: one open drawing, its lock,
// and the host's part of running a typed command. Only what acadTetris and its example call.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Linq;
using System.Reflection;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; } = new Document();
        public event DocumentLockModeChangedEventHandler DocumentLockModeChanged;

        internal bool Vetoed(string command)
        {
            var e = new DocumentLockModeChangedEventArgs(command);
            DocumentLockModeChanged?.Invoke(this, e);
            return e.vetoed;
        }
    }

    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);

    public class DocumentLockModeChangedEventArgs : EventArgs
    {
        internal bool vetoed;
        internal DocumentLockModeChangedEventArgs(string command) { GlobalCommandName = command; }
        public string GlobalCommandName { get; }
        public void Veto() { vetoed = true; }
    }

    public class Document
    {
        public Database Database { get; } = new Database();
        public DocumentLock LockDocument() { return new DocumentLock(); }

        // Runs the [CommandMethod] of the loaded plug-ins that the text names, unless a lock handler vetoes it.
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            string name = command.Trim().ToUpperInvariant();
            string stub = typeof(CommandMethodAttribute).Assembly.GetName().Name;
            MethodInfo method = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == stub))
                .SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                .FirstOrDefault(m => m.GetCustomAttributes<CommandMethodAttribute>().Any(c => c.GlobalName.ToUpperInvariant() == name));
            if (method != null && !Application.DocumentManager.Vetoed(name))
            {
                method.Invoke(null, null);
            }
        }
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}

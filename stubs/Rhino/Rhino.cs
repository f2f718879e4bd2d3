// Stand-in for Rhino's assemblies RhinoCommon and Rhino.UI: Rhino, a CAD system, can't be had here.
// Only the members that the plug-in, its example and its tests call. A document holds objects in
// memory, a plug-in loads from its .rhp, commands run by name, and Rhino's own UI is the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);

        public static void WriteLine(string format, params object[] args) => Console.WriteLine(format, args);

        /// <summary>Keeps Rhino's message pump alive; there is none here.</summary>
        public static void Wait()
        {
        }

        /// <summary>Runs a command as Rhino's command line does: a leading '-' runs it scripted.</summary>
        public static Result ExecuteCommand(RhinoDoc document, string commandName)
        {
            var scripted = commandName.StartsWith("-");
            if (!Command.Loaded.TryGetValue(commandName.TrimStart('-'), out var command))
            {
                WriteLine("Unknown command: {0}", commandName);
                return Result.UnknownCommand;
            }

            return command.Run(document, scripted ? RunMode.Scripted : RunMode.Interactive);
        }
    }

    public class DocumentSaveEventArgs : EventArgs
    {
        public string FileName { get; internal set; }
    }

    public class RhinoDoc
    {
        public ObjectTable Objects { get; } = new ObjectTable();

        public static event EventHandler<DocumentSaveEventArgs> EndSaveDocument;

        /// <summary>
        /// The template name is ignored and every document starts empty, unlike Rhino, which starts
        /// the new document from the named template file.
        /// </summary>
        public static RhinoDoc Create(string modelTemplateFileName) => new RhinoDoc();

        /// <summary>Writes a line for each object asked for (all, or the selected ones only).</summary>
        public bool WriteFile(string path, FileWriteOptions options)
        {
            // Writes plain text, one line per object, instead of the .3dm model that Rhino writes,
            // and SuppressDialogBoxes is never read.
            File.WriteAllLines(path, Objects
                .Where(o => !options.WriteSelectedObjectsOnly || o.Selected)
                .Select(o => $"{o.Id} {o.ObjectType}" + (o.Geometry is Brep b ? $" deformable={b.IsDeformable}" : "")));
            EndSaveDocument?.Invoke(this, new DocumentSaveEventArgs { FileName = path });
            return true;
        }
    }

    public class PersistentSettings
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string GetString(string key, string defaultValue) =>
            _values.TryGetValue(key, out var value) ? value : defaultValue;

        public void SetString(string key, string value) => _values[key] = value;
    }
}

namespace Rhino.Commands
{
    public enum Result
    {
        Success,
        Cancel,
        Failure,
        UnknownCommand
    }

    [Flags]
    public enum RunMode
    {
        Interactive = 1,
        Scripted = 2
    }

    public abstract class Command
    {
        internal static readonly Dictionary<string, Command> Loaded = new Dictionary<string, Command>();

        public abstract string EnglishName { get; }

        /// <summary>This command's settings, kept for the life of the process.</summary>
        public PersistentSettings Settings { get; } = new PersistentSettings();

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
        private static readonly Dictionary<string, string> Paths = new Dictionary<string, string>();

        public static string PathFromName(string pluginName) =>
            Paths.TryGetValue(pluginName, out var path) ? path : null;

        /// <summary>Loads a plug-in as Rhino does: creates its PlugIn class, then each of its commands.</summary>
        public static void LoadPlugIn(string path)
        {
            path = Path.GetFullPath(path);
            var assembly = Assembly.LoadFrom(path);
            var name = assembly.GetName().Name;
            if (Paths.ContainsKey(name))
            {
                return;
            }

            Paths[name] = path;
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => new AssemblyName(e.Name).Name == name ? assembly : null;
            var types = assembly.GetTypes().Where(t => !t.IsAbstract).ToList();
            foreach (var type in types.Where(typeof(PlugIn).IsAssignableFrom))
            {
                Activator.CreateInstance(type);
            }

            foreach (var type in types.Where(typeof(Command).IsAssignableFrom))
            {
                var command = (Command)Activator.CreateInstance(type);
                Command.Loaded[command.EnglishName] = command;
            }
        }
    }
}

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        public GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
    }

    public class Brep : GeometryBase
    {
        public bool IsDeformable { get; set; }

        /// <summary>True for a single face, false for a polysurface.</summary>
        public bool IsSurface { get; set; }

        public bool MakeDeformable() => IsDeformable = true;
    }

    public class SubD : GeometryBase
    {
        /// <summary>
        /// Ignores the options and returns an empty brep already marked deformable, whereas Rhino
        /// converts the SubD's actual surface as the options ask.
        /// </summary>
        public Brep ToBrep(SubDToBrepOptions options) => new Brep { IsDeformable = true };
    }

    public class SubDToBrepOptions
    {
        public enum ExtraordinaryVertexProcessOption
        {
            None,
            LocalG2
        }

        public static SubDToBrepOptions DefaultUnpacked => new SubDToBrepOptions();

        public bool PackFaces { get; set; }

        public ExtraordinaryVertexProcessOption ExtraordinaryVertexProcess { get; set; }
    }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
        public bool SuppressDialogBoxes { get; set; }
        public bool WriteSelectedObjectsOnly { get; set; }
    }
}

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType
    {
        None = 0,
        Brep = 0x10,
        SubD = 0x40000000,
        AnyObject = -1
    }

    public class ObjectEnumeratorSettings
    {
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
        public bool SelectedObjectsFilter { get; set; }
    }

    public class RhinoObject
    {
        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; internal set; }
        /// <summary>
        /// Every geometry that is not a SubD reports Brep here, whereas Rhino gives each kind of
        /// object its own type.
        /// </summary>
        public ObjectType ObjectType => Geometry is SubD ? ObjectType.SubD : ObjectType.Brep;
        internal bool Selected;

        public GeometryBase DuplicateGeometry() => Geometry.Duplicate();
    }

    public class ObjRef
    {
        public ObjRef(RhinoObject rhinoObject)
        {
            Object = rhinoObject;
        }

        internal RhinoObject Object { get; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        public Guid Add(GeometryBase geometry)
        {
            var obj = new RhinoObject { Geometry = geometry };
            _objects.Add(obj);
            return obj.Id;
        }

        public bool Replace(ObjRef objref, Brep brep)
        {
            objref.Object.Geometry = brep;
            return true;
        }

        public bool Delete(Guid objectId, bool quiet) => _objects.RemoveAll(o => o.Id == objectId) > 0;

        public int Select(IEnumerable<Guid> objectIds) => objectIds.Count(Select);

        public bool Select(Guid objectId)
        {
            var obj = _objects.FirstOrDefault(o => o.Id == objectId);
            return obj != null && (obj.Selected = true);
        }

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _objects.Where(o => o.Selected).ToList();

        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) =>
            _objects.Where(o => (o.ObjectType & settings.ObjectTypeFilter) != 0 &&
                                (!settings.SelectedObjectsFilter || o.Selected)).ToList();

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Input
{
    public static class RhinoGet
    {
        /// <summary>Asks on the console; an empty answer cancels.</summary>
        public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
        {
            Console.Write(prompt + ": ");
            var answer = Console.ReadLine();
            if (string.IsNullOrEmpty(answer))
            {
                return Result.Cancel;
            }

            outputString = answer;
            return Result.Success;
        }
    }
}

namespace Rhino.UI
{
    public enum ShowMessageButton
    {
        OK
    }

    public enum ShowMessageIcon
    {
        Warning
    }

    public static class Dialogs
    {
        public static void ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon) =>
            Console.WriteLine("[{0}] {1}", title, message);
    }

    /// <summary>Rhino's save dialog, asked on the console; an empty answer cancels.</summary>
    public class SaveFileDialog
    {
        public string Filter { get; set; }
        public string DefaultExt { get; set; }
        public string FileName { get; set; }

        public bool ShowSaveDialog()
        {
            Console.Write("Save as ({0}): ", Filter);
            FileName = Console.ReadLine();
            return !string.IsNullOrEmpty(FileName);
        }
    }

    public static class RhinoEtoApp
    {
        /// <summary>Rhino's main window; there is none here, so dialogs open without an owner.</summary>
        public static Eto.Forms.Window MainWindow => null;
    }
}

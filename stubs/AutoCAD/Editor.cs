// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.ApplicationServices, .EditorInput, .GraphicsInterface):
// documents, and the Editor as the user's typed input. Prompts and messages go to standard output; answers are
// read a line at a time from standard input (Console.In). Objects are named by their handles, in hex.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal Document() { Database = new Database(); Editor = new Editor(this); }
        public Database Database { get; }
        public Editor Editor { get; }
    }

    public class DocumentCollection
    {
        /// <summary>Starts as one empty drawing.</summary>
        public Document MdiActiveDocument { get; set; } = new Document();

        /// <summary>Opens another empty drawing.</summary>
        public Document Add(string templateFileName) => new Document();
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    using Autodesk.AutoCAD.ApplicationServices;

    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public enum SamplerStatus { OK, NoChange, Cancel }

    public enum CursorType { NotSet, Crosshair, RectangularCursor, RubberBand }

    [Flags]
    public enum UserInputControls
    {
        /// <summary>
        /// Only three of AutoCAD's input-control flags are declared here.
        /// </summary>
        Accept3dCoordinates = 128,
        NullResponseAccepted = 8,
        GovernedByUCSDetect = 4096
    }

    public class KeywordCollection : List<string>
    {
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
    }

    public class PromptEntityOptions : PromptOptions
    {
        private string _rejectMessage = "\nThe object is not allowed.";
        private readonly List<Type> _allowed = new List<Type>();

        public PromptEntityOptions(string message) : base(message) { }

        public void SetRejectMessage(string message) => _rejectMessage = message;
        /// <summary>
        /// The exactMatch argument is ignored, so subclasses of the given type are always allowed;
        /// in AutoCAD, true admits only that exact class.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch) => _allowed.Add(type);

        internal string RejectMessage => _rejectMessage;
        internal bool Allows(DBObject dbObject) => _allowed.Count == 0 || _allowed.Any(t => t.IsInstanceOfType(dbObject));
    }

    public class JigPromptPointOptions : PromptOptions
    {
        public JigPromptPointOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public CursorType Cursor { get; set; }
        public UserInputControls UserInputControls { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id) : base(status, "") { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, "") { Value = value; }
        public Point3d Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable
    {
        private readonly List<SelectedObject> _objects;
        internal SelectionSet(List<SelectedObject> objects) { _objects = objects; }
        public int Count => _objects.Count;
        public IEnumerator GetEnumerator() => _objects.GetEnumerator();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class Editor
    {
        private readonly Document _document;
        internal Editor(Document document) { _document = document; }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public void WriteMessage(string message) => Console.Write(message);

        /// <summary>
        /// Empty body: nothing is redrawn here, whereas AutoCAD's Regen regenerates the drawing's
        /// display.
        /// </summary>
        public void Regen() { }

        /// <summary>One line; an empty line is an empty answer; end of input is Cancel.</summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            // The whole line, spaces included, is the answer; in AutoCAD a space ends the string
            // unless spaces are allowed in the options.
            Console.Write(options.Message + " ");
            string line = Console.In.ReadLine();
            return line == null ? new PromptResult(PromptStatus.Cancel, "") : new PromptResult(PromptStatus.OK, line);
        }

        /// <summary>One line of handles; an empty line, or no known handle, is not OK.</summary>
        public PromptSelectionResult GetSelection()
        {
            Console.Write("\nSelect objects: ");
            string line = Console.In.ReadLine();
            if (line == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            List<SelectedObject> found = Handles(line)
                .Select(h => _document.Database.Find(h)).Where(o => o != null).Distinct()
                .Select(o => new SelectedObject(o.ObjectId)).ToList();
            return found.Count == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(found));
        }

        /// <summary>One handle; an object of a class the options don't allow gets the reject message and the prompt again.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                Console.Write(options.Message + " ");
                string line = Console.In.ReadLine();
                if (line == null) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
                if (line.Trim().Length == 0) return new PromptEntityResult(PromptStatus.None, ObjectId.Null);
                DBObject found = _document.Database.Find(line.Trim());
                if (found == null) Console.Write("\n*Invalid selection*");
                else if (!options.Allows(found)) Console.Write(options.RejectMessage);
                else return new PromptEntityResult(PromptStatus.OK, found.ObjectId);
            }
        }

        /// <summary>
        /// One point "x,y" a line, each handed to the jig's sampler and applied when it answers OK;
        /// an empty line ends the drag (OK), end of input cancels it.
        /// </summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts();
            while (true)
            {
                string line = Console.In.ReadLine();
                if (line == null) return new PromptResult(PromptStatus.Cancel, "");
                if (line.Trim().Length == 0) return new PromptResult(PromptStatus.OK, "");
                double[] xyz = line.Split(',').Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
                if (xyz.Length < 2 || xyz.Length > 3 || xyz.Any(double.IsNaN))
                {
                    Console.Write("\nPoint or option keyword required.");
                    continue;
                }
                prompts.Next = new Point3d(xyz[0], xyz[1], xyz.Length == 3 ? xyz[2] : 0);
                SamplerStatus status = jig.Sample(prompts);
                if (status == SamplerStatus.Cancel) return new PromptResult(PromptStatus.Cancel, "");
                if (status == SamplerStatus.OK) jig.Apply();
            }
        }

        private static IEnumerable<string> Handles(string line) =>
            line.Split(new[] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public class JigPrompts
    {
        internal Point3d Next { get; set; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            Console.Write(options.Message);
            // Always answers OK with the point that Drag has just read, never Cancel or a keyword
            // as AutoCAD can.
            return new PromptPointResult(PromptStatus.OK, Next);
        }
    }

    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        internal SamplerStatus Sample(JigPrompts prompts) => Sampler(prompts);
        internal abstract void Apply();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
        protected abstract bool Update();
        internal override void Apply() => Update();
    }

    public abstract class DrawJig : Jig
    {
        protected abstract bool WorldDraw(WorldDraw draw);
        internal override void Apply() => WorldDraw(new WorldDraw());
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>Nothing is displayed here: the geometry drawn is only kept.</summary>
    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    public class WorldGeometry
    {
        private readonly Stack<Matrix3d> _transforms = new Stack<Matrix3d>();

        public bool PushModelTransform(Matrix3d matrix) { _transforms.Push(matrix); return true; }
        public bool PopModelTransform() { _transforms.Pop(); return true; }
        public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker) => points.Count > 1;
    }
}

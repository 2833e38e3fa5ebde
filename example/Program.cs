// The short host: it does AutoCAD's part for the BlocksPattern plug-in and no more. It opens a sample drawing laid
// out through the AutoCAD stand-in, reads command names from standard input and calls the command of that name on a
// Commands instance (created at the first command, as AutoCAD does); the command's prompts read the lines that
// follow. After each command it lists the drawing.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace BlocksPattern.Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            SampleDrawing.LayOut(db);
            ListDrawing(db);

            Commands commands = null;
            Console.Write("\nCommand: ");
            string name;
            while ((name = Console.In.ReadLine()) != null)
            {
                MethodInfo command = typeof(Commands).GetMethods().FirstOrDefault(m =>
                    string.Equals(m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName, name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (command == null)
                {
                    Console.WriteLine($"Unknown command \"{name.Trim()}\".");
                }
                else
                {
                    if (commands == null) commands = new Commands();
                    command.Invoke(commands, null);
                    Console.WriteLine();
                    ListDrawing(db);
                }
                Console.Write("\nCommand: ");
            }
        }

        /// <summary>Each block record with its live entities: handle, class, layer, extents; a block reference's block name and position.</summary>
        private static void ListDrawing(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId recordId in (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))
                {
                    var record = (BlockTableRecord)tr.GetObject(recordId, OpenMode.ForRead);
                    Console.WriteLine($"Block record {record.Name}:");
                    foreach (ObjectId id in record)
                    {
                        var entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                        string extents = entity.Bounds.HasValue ? $"{Format(entity.Bounds.Value.MinPoint)} to {Format(entity.Bounds.Value.MaxPoint)}" : "none";
                        string reference = entity is BlockReference br ? $", block {br.Name} at {Format(br.Position)}" : "";
                        Console.WriteLine($"  {entity.Handle} {id.ObjectClass.Name} on layer {entity.Layer}, extents {extents}{reference}");
                    }
                }
                tr.Commit();
            }
        }

        private static string Format(Point3d p) =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.###},{1:0.###})", p.X, p.Y);
    }
}

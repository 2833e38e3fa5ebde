// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime and .Colors): command attribute, errors, class info, colours.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// Only the global name is kept, whereas AutoCAD's attribute also has overloads that take a
        /// group, a local name and command flags.
        /// </summary>
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    /// <summary>Run-time class of a database object: its name is AcDb followed by the class name.</summary>
    public class RXClass
    {
        private readonly Type _type;
        internal RXClass(Type type) { _type = type; }
        public string Name => "AcDb" + _type.Name;
        public bool IsDerivedFrom(RXClass other) => other._type.IsAssignableFrom(_type);
    }

    public abstract class RXObject
    {
        public static RXClass GetClass(Type type) => new RXClass(type);
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195 }

    public class Color
    {
        private Color(ColorMethod method, short index) { ColorMethod = method; ColorIndex = index; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public static Color FromColorIndex(ColorMethod method, short index) => new Color(method, index);
        public override string ToString() => ColorMethod == ColorMethod.ByAci ? ColorIndex.ToString() : ColorMethod.ToString();
    }
}

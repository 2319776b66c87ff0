// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Runtime): command attributes, errors, class info.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, NoMultiple = 16, NoTileMode = 32,
        NoPaperSpace = 64, NoOem = 256, Undefined = 512, InProgress = 1024, Defun = 2048, NoNewStack = 65536,
        NoInternalLock = 131072, DocReadLock = 524288, DocExclusiveLock = 1048576, Session = 2097152, Interruptible = 4194304,
        NoHistory = 8388608, NoUndoMarker = 16777216, NoBlockEditor = 33554432, NoActionRecording = 67108864, ActionMacro = 134217728
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
        public CommandMethodAttribute(string globalName) : this(null, globalName, null, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(groupName, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName; GlobalName = globalName; LocalizedNameId = localizedNameId; Flags = flags;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class CommandClassAttribute : Attribute
    {
        public Type Type { get; }
        public CommandClassAttribute(Type type) { Type = type; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public Type Type { get; }
        public ExtensionApplicationAttribute(Type type) { Type = type; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus
    {
        OK = 0, NotImplementedYet, InvalidInput, KeyNotFound, DuplicateKey, NullObjectId, WasErased, NotOpenForWrite,
        InvalidIndex, OutOfRange, FileNotFound, FilerError, NotApplicable, InvalidDwgVersion, WrongObjectType,
        DuplicateRecordName, BadDxfSequence, NullObjectPointer, UserBreak, WasOpenForWrite, CannotBeErasedByCaller,
        NoDatabase, InvalidKey, NotInDatabase, AlreadyInDb, BadLayerName, LockViolation, FileAccessErr, InvalidFileExtension
    }

    public class Exception : System.Exception
    {
        public ErrorStatus ErrorStatus { get; }
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
        public Exception() : base("eNotApplicable") { ErrorStatus = ErrorStatus.NotApplicable; }
        public override string Message => "e" + ErrorStatus + (base.Message == ErrorStatus.ToString() ? "" : ": " + base.Message);
    }

    /// <summary>Runtime class information: the class name and the DXF name of a stand-in type.</summary>
    public class RXClass
    {
        private static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();
        public Type Type { get; }
        public string Name { get; }
        public string DxfName { get; }
        public RXClass MyParent => Type.BaseType == null || Type.BaseType == typeof(object) ? null : GetClass(Type.BaseType);
        private RXClass(Type type)
        {
            Type = type;
            var info = (ClassInfoAttribute)Attribute.GetCustomAttribute(type, typeof(ClassInfoAttribute), false);
            // The stub derives names from the managed type rather than the host's native class
            // registry. With no attribute, a type named Line gives "AcDbLine" and the DXF name
            // "LINE".
            Name = info?.Name ?? "AcDb" + type.Name;
            DxfName = info?.DxfName ?? type.Name.ToUpperInvariant();
        }
        public static RXClass GetClass(Type type)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(type, out RXClass c)) classes[type] = c = new RXClass(type);
                return c;
            }
        }
        public bool IsDerivedFrom(RXClass other) => other != null && other.Type.IsAssignableFrom(Type);
        public override string ToString() => Name;
    }

    /// <summary>Stand-in only: the class name and DXF name a type has in the host.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ClassInfoAttribute : Attribute
    {
        public string Name { get; }
        public string DxfName { get; }
        public ClassInfoAttribute(string name, string dxfName) { Name = name; DxfName = dxfName; }
    }

    public abstract class RXObject : IDisposable
    {
        public static RXClass GetClass(Type type) => RXClass.GetClass(type);
        public RXClass GetRXClass() => RXClass.GetClass(GetType());
        /// <summary>
        /// Always zero in this stub, whereas the host returns the pointer to the native object this
        /// wrapper stands for.
        /// </summary>
        public IntPtr UnmanagedObject => IntPtr.Zero;
        [field: NonSerialized] public bool IsDisposed { get; protected set; }
        /// <summary>
        /// This stub only sets the flag, whereas the host also releases the native object the
        /// wrapper holds.
        /// </summary>
        public virtual void Dispose() { IsDisposed = true; }
    }

    public abstract class DisposableWrapper : RXObject { }

    /// <summary>A progress bar on the host's status line; the stand-in only counts.</summary>
    public class ProgressMeter : IDisposable
    {
        public int Limit { get; private set; }
        public int Position { get; private set; }
        public string Message { get; private set; }
        public void Start() { Position = 0; }
        public void Start(string message) { Message = message; Position = 0; }
        public void SetLimit(int max) { Limit = max; }
        public void MeterProgress() { Position++; }
        /// <summary>
        /// Empty in this stub, whereas the host removes the bar from the status line.
        /// </summary>
        public void Stop() { }
        public void Dispose() { }
    }
}

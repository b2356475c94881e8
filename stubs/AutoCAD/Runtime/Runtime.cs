// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Runtime), written for this project:
// only the members the project calls, doing plain real work.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Implemented by a plug-in; the host calls Initialize after loading and Terminate on exit.</summary>
    public partial interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        UsePickSet = 2,
        Session = 0x200000,
    }

    /// <summary>Marks a method as a command of the host's command line.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public partial class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(null, globalName, null, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            LocalizedNameId = localizedNameId;
            Flags = flags;
        }

        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
    }

    /// <summary>Marks a method as a LISP function; it gets the arguments as a ResultBuffer.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public partial class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) : this(globalName, null) { }
        public LispFunctionAttribute(string globalName, string localizedNameId)
        {
            GlobalName = globalName;
            LocalizedNameId = localizedNameId;
        }

        public string GlobalName { get; }
        public string LocalizedNameId { get; }
    }

    /// <summary>Names the class of an assembly that implements IExtensionApplication.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public partial class ExtensionApplicationAttribute : Attribute
    {
        public Type Type { get; }
    }

    /// <summary>Names a class of an assembly that holds commands.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public partial class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    /// <summary>The host's error, carrying its status code.</summary>
    public partial class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString()) { ErrorStatus = errorStatus; }
        public Exception(ErrorStatus errorStatus, string message) : base(message) { ErrorStatus = errorStatus; }

        public ErrorStatus ErrorStatus { get; }
    }

    public enum ErrorStatus
    {
        NotApplicable = 2,
        InvalidInput = 3,
        UnknownHandle = 13,
        NullObjectPointer = 15,
        NullObjectId = 16,
        KeyNotFound = 22,
        InvalidIndex = 24,
        AlreadyInDb = 26,
        InvalidExtents = 30,
        WasErased = 52,
        DuplicateRecordName = 70,
        OnLockedLayer = 74,
        RegappIdNotFound = 121,
        NotTopTransaction = 162,
        NotOpenForWrite = 56,
        NotInDatabase = 62,
        FileNotFound = 89,
        InvalidKey = 130,
        NoActiveTransactions = 160,
        BadDxfSequence = 304,
        DwgNotRecoverable = 446,
    }
}

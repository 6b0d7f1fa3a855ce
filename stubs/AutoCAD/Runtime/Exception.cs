// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Runtime): not AutoCAD, only what the plug-in calls.
namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        NotApplicable = 3,
        InvalidInput = 5,
        KeyNotFound = 47,
        DuplicateKey = 48,
        NullObjectId = 52,
        WasErased = 84,
        OnLockedLayer = 96,
        InvalidIndex = 111,
        FileNotFound = 117,
        NoActiveTransactions = 305,
    }

    /// <summary>The error AutoCAD's API throws, with its status.</summary>
    public class Exception : System.Exception
    {
        public Exception() : this(ErrorStatus.NotApplicable) { }
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }
}

using System;

namespace ND {
    /// <summary>
    /// Marks a method that runs as a callback (animation event, Invoke, SendMessage) on an object
    /// whose state is saved, so it is known to the state saving and keeps its name. Builds that
    /// strip state saving use the obfuscator's DoNotRename in its place.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class StateSaveCallbackAttribute : Attribute {
    }
}

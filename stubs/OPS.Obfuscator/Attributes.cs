// Stand-in for OPS Obfuscator attributes: markers only; nothing reads them (no obfuscation runs here).
using System;

namespace OPS.Obfuscator.Attribute
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DoNotRenameAttribute : System.Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DoNotObfuscateClassAttribute : System.Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DoNotObfuscateMethodBodyAttribute : System.Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DoNotUseClassForFakeCodeAttribute : System.Attribute { }
}

// Some game files name the attribute as Obfuscator.Attribute.DoNotRename (without OPS.).
namespace Obfuscator.Attribute
{
    public class DoNotRenameAttribute : OPS.Obfuscator.Attribute.DoNotRenameAttribute { }
}

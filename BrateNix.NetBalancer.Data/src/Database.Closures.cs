using Microsoft.FSharp.Core;

/// <summary>
/// The steps of Database.SettingsLoading.cs's text formatters, each handing its argument to the function it wraps.
/// </summary>
public static partial class Database {
    internal sealed partial class StringTransformWrapper {
        public override string Invoke(string text) {
            // This is the last step of a chain: the final string goes to the wrapped function and
            // its text is returned.
            return Function.Invoke(text);
        }
    }

    internal sealed partial class StringTransformPartialOne {
        public override FSharpFunc<string, string> Invoke(string text) {
            // One string is applied and a wrapper for the one string still to come is returned.
            return new StringTransformWrapper(Function.Invoke(text));
        }
    }

    internal sealed partial class StringTransformPartialTwo {
        public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string text) {
            return new StringTransformPartialOne(Function.Invoke(text));
        }
    }

    internal sealed partial class StringTransformPartialThree {
        public override FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Invoke(string text) {
            // This is the outermost wrapper. After this call the caller still supplies three more
            // strings before text comes out.
            return new StringTransformPartialTwo(Function.Invoke(text));
        }
    }

    internal sealed partial class StringTransformPartialTwoB {
        public override string Invoke(string text) {
            return Function.Invoke(text);
        }
    }

    internal sealed partial class StringTransformPartialOneB {
        public override FSharpFunc<string, string> Invoke(string text) {
            // The B chain takes two strings in all.
            return new StringTransformPartialTwoB(Function.Invoke(text));
        }
    }
}

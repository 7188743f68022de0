using System;
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public class Logging {
    public static ILogger Logger => CyvivexLogging.Internal.logger;
    /// <summary>
    /// Builds the list by hand for up to four types and copies the span into an array only for five
    /// or more. types[0] becomes the head, so order is kept, and an empty span gives an empty list.
    /// </summary>
    public static CyvivexLogging.ILogger Create(ReadOnlySpan<Type> types) => CyvivexLogging.Internal.create(types.Length switch {
        0 => FSharpList<Type>.Empty,
        1 => FSharpList<Type>.Cons(types[0], FSharpList<Type>.Empty),
        2 => FSharpList<Type>.Cons(types[0], FSharpList<Type>.Cons(types[1], FSharpList<Type>.Empty)),
        3 => FSharpList<Type>.Cons(types[0], FSharpList<Type>.Cons(types[1], FSharpList<Type>.Cons(types[2], FSharpList<Type>.Empty))),
        4 => FSharpList<Type>.Cons(types[0], FSharpList<Type>.Cons(types[1], FSharpList<Type>.Cons(types[2], FSharpList<Type>.Cons(types[3], FSharpList<Type>.Empty)))),
        _ => ListModule.OfSeq(types.ToArray())
    });
    /// <summary>
    /// Keeps the array's order, so the first element is the head of the list.
    /// </summary>
    public static CyvivexLogging.ILogger Create(Type[] types) => CyvivexLogging.Internal.create(ListModule.OfArray(types));
    /// <summary>
    /// Types go into the list in the order the type parameters are written.
    /// </summary>
    public static CyvivexLogging.ILogger Create<TA>() => CyvivexLogging.Internal.create(FSharpList<Type>.Cons(typeof(TA), FSharpList<Type>.Empty));
    public static CyvivexLogging.ILogger Create<TA, TB>() => CyvivexLogging.Internal.create(FSharpList<Type>.Cons(typeof(TA), FSharpList<Type>.Cons(typeof(TB), FSharpList<Type>.Empty)));
    public static CyvivexLogging.ILogger Create<TA, TB, TC>() => CyvivexLogging.Internal.create(FSharpList<Type>.Cons(typeof(TA), FSharpList<Type>.Cons(typeof(TB), FSharpList<Type>.Cons(typeof(TC), FSharpList<Type>.Empty))));
    public static CyvivexLogging.ILogger Create<TA, TB, TC, TD>() => CyvivexLogging.Internal.create(FSharpList<Type>.Cons(typeof(TA), FSharpList<Type>.Cons(typeof(TB), FSharpList<Type>.Cons(typeof(TC), FSharpList<Type>.Cons(typeof(TD), FSharpList<Type>.Empty)))));
}

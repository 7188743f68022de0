/*
 * Turns one or more Type values into a logger whose category names those types. The Logging class
 * packs the types, in the order given, into an F# list and passes it to
 * CyvivexLogging.Internal.create, which builds a TypedLogger around a logger obtained from
 * Cyvivex.Logging.getLogger. TypedLogger keeps the list for callers and forwards scope, level
 * checks and log calls unchanged to that inner logger, so filtering and output follow whatever the
 * factory set up for the joined category name.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public class Logging {
    /// <summary>
    /// Each read goes through Internal.logger, which calls Cyvivex.Logging.getLogger("Cyvivex")
    /// again; nothing is cached here.
    /// </summary>
    public static ILogger Logger => CyvivexLogging.Internal.logger;
    /// <summary>
    /// Spans of zero to four types are consed into a list directly, head first, so types[0] stays
    /// first; longer spans are copied to an array before conversion. Two types A and B yield [A;
    /// B].
    /// </summary>
    public static CyvivexLogging.ILogger Create(ReadOnlySpan<Type> types) => CyvivexLogging.Internal.create(types.Length switch {
        0 => FSharpList<Type>.Empty,
        1 => FSharpList<Type>.Cons(types[0], FSharpList<Type>.Empty),
        2 => FSharpList<Type>.Cons(types[0], FSharpList<Type>.Cons(types[1], FSharpList<Type>.Empty)),
        3 => FSharpList<Type>.Cons(types[0], FSharpList<Type>.Cons(types[1], FSharpList<Type>.Cons(types[2], FSharpList<Type>.Empty))),
        4 => FSharpList<Type>.Cons(types[0], FSharpList<Type>.Cons(types[1], FSharpList<Type>.Cons(types[2], FSharpList<Type>.Cons(types[3], FSharpList<Type>.Empty)))),
        _ => ListModule.OfSeq(types.ToArray())
    });
    public static CyvivexLogging.ILogger Create(Type[] types) => CyvivexLogging.Internal.create(ListModule.OfArray(types));
    public static CyvivexLogging.ILogger Create<TA>() => CyvivexLogging.Internal.create(FSharpList<Type>.Cons(typeof(TA), FSharpList<Type>.Empty));
    public static CyvivexLogging.ILogger Create<TA, TB>() => CyvivexLogging.Internal.create(FSharpList<Type>.Cons(typeof(TA), FSharpList<Type>.Cons(typeof(TB), FSharpList<Type>.Empty)));
    public static CyvivexLogging.ILogger Create<TA, TB, TC>() => CyvivexLogging.Internal.create(FSharpList<Type>.Cons(typeof(TA), FSharpList<Type>.Cons(typeof(TB), FSharpList<Type>.Cons(typeof(TC), FSharpList<Type>.Empty))));
    public static CyvivexLogging.ILogger Create<TA, TB, TC, TD>() => CyvivexLogging.Internal.create(FSharpList<Type>.Cons(typeof(TA), FSharpList<Type>.Cons(typeof(TB), FSharpList<Type>.Cons(typeof(TC), FSharpList<Type>.Cons(typeof(TD), FSharpList<Type>.Empty)))));
}

/// <summary>
/// Logger facade the global Logging class wraps: loggers named after one or more types, made by
/// the factory Cyvivex.Logging holds.
/// </summary>
public static class CyvivexLogging {
    /// <summary>
    /// A logger created for a list of types; its category is their full names joined with ", ".
    /// </summary>
    public interface ILogger : Microsoft.Extensions.Logging.ILogger {
        FSharpList<Type> Types { get; }
    }

    public static class Internal {
        private sealed class TypedLogger : ILogger {
            private readonly Microsoft.Extensions.Logging.ILogger inner;

            internal TypedLogger(FSharpList<Type> types) {
                Types = types;
                // The category is computed once, here: for [typeof(string); typeof(int)] it
                // becomes "System.String, System.Int32".
                inner = Cyvivex.Logging.getLogger(string.Join(", ", ListModule.Map(FuncConvert.FromFunc<Type, string>(t => t.FullName), types)));
            }

            public FSharpList<Type> Types { get; }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => inner.BeginScope(state);

            public bool IsEnabled(LogLevel logLevel) => inner.IsEnabled(logLevel);

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
                inner.Log(logLevel, eventId, state, exception, formatter);
        }

        /// <summary>
        /// The general "Cyvivex" logger.
        /// </summary>
        public static Microsoft.Extensions.Logging.ILogger logger => Cyvivex.Logging.getLogger("Cyvivex");

        /// <summary>
        /// Every call builds a new TypedLogger and makes a new getLogger lookup.
        /// </summary>
        public static ILogger create(FSharpList<Type> types) => new TypedLogger(types);
    }
}

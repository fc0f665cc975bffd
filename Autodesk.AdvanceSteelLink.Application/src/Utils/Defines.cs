/*
 * Runs a function and returns its result, swallowing any exception and returning default(T)
 * instead. The second overload also calls a callback when the function throws, and discards the
 * callback's result.
 */
using System;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class Defines
    {
        public static T TryCatch<T>(Func<T> function)
        {
            try { return function(); }
            catch (Exception) { }
            return default(T);
        }

        public static T TryCatch<T,R>(Func<T> function, Func<R> exception)
        {
            try { return function(); }
            catch (Exception) { exception(); }
            return default(T);
        }
    }
}

/*
 * Provides equality comparers for hashed collections and LINQ set operations. One treats Revit
 * elements as equal when their ids match. The other passes both equality and hashing to functions
 * the caller supplies.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ElementEqualityComparer : IEqualityComparer<Element>
    {
      public bool Equals(Element e1, Element e2)
      {
        // Two nulls count as equal, and a single null never matches.
        if (e2 == null && e1 == null)
          return true;
        if (e1 == null || e2 == null)
          return false;
        else if (e1.Id == e2.Id)
          return true;

        return false;
      }
      public int GetHashCode(Element el)
      {
        // The hash comes from Id.Value, so elements that are equal by id always share a hash.
        return el.Id.Value.GetHashCode();
      }
    }

        public class InlineComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> getEquals;
            private readonly Func<T, int> getHashCode;

            /// <summary>
            /// The two functions must agree, meaning equal values must give equal hashes, or
            /// lookups in hashed collections miss.
            /// </summary>
            public InlineComparer(Func<T, T, bool> equals, Func<T, int> hashCode) 
            {
                this.getEquals = equals;
                this.getHashCode = hashCode;
            }
            public bool Equals(T x, T y)
            {
                return this.getEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                return this.getHashCode(obj);
            }
        }
}

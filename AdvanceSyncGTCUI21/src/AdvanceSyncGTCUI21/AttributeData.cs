/*
 * Holds one attribute's two names and two flags. Clone makes a memberwise copy, which shares no
 * changeable state because every field is a string or a bool.
 */
using System;

namespace AdvanceSyncGTCUI21
{
    public class AttributeData : ICloneable
    {
        public string InternalName { get; set; }
        public string RunName { get; set; }
        public bool IsUsed { get; set; }
        public bool HasBitmap { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}

/*
 * Describes a named parameter with its .NET type and length, all readonly and fixed at
 * construction. The two-argument constructor sets length to 0.
 */
using System;

namespace JalraRex
{
    internal class TzParameter
    {
        internal readonly string name;
        internal readonly Type type;
        internal readonly int length;
        internal TzParameter(string name, Type type)
        {
            this.name = name;
            this.type = type;
            this.length = 0;
        }
        internal TzParameter(string name, Type type, int length)
        {
            this.name = name;
            this.type = type;
            this.length = length;
        }
    }
}

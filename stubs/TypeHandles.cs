// Stand-in for TypeHandles.TypeHandles, through which the program names some types by a number
// instead of by name. Nothing is recovered from the number: every handle is the empty one, for which
// Type.GetTypeFromHandle gives null, so a comparison of an object's type with it is always false.
using System;

namespace TypeHandles
{
    public static class TypeHandles
    {
        public static RuntimeTypeHandle GetTypeHandle(int token)
        {
            return default(RuntimeTypeHandle);
        }
    }
}

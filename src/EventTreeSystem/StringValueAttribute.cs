/*
 * Declares a marker attribute with no members or constructor arguments.
 */
using System;

namespace EventTreeSystem
{
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute()
        {

        }
    }
}

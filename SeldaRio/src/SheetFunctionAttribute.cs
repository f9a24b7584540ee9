/*
 * Attribute carrying a sheet name, fixed by its constructor and read-only outside the class.
 */
using System;

namespace SeldaRio
{
    public class SheetFunctionAttribute : Attribute
    {
        public string SheetName { get; private set; }
        public SheetFunctionAttribute( string sheetName )
        {
            SheetName = sheetName;
        }
    }
}

/*
 * Provides an object whose text comes from TzLocalization and which converts implicitly to that
 * text.
 */
using IxtaVik;

namespace TelbeNix.Controls
{
    public class NewDatabaseItem
    {
        public override string ToString()
        {
            return IxtaVik.TzLocalization.CreateText(520157, "<New database>");
        }

        /// <summary>
        /// Delegates to ToString, so converting a null item throws NullReferenceException.
        /// </summary>
        public static implicit operator string(NewDatabaseItem item)
        {
            return item.ToString();
        }
    }
}

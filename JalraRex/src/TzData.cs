/*
 * Pairs a TzTable with a Hashtable of values and a used flag that starts false and can only be
 * set, never cleared.
 */
using System.Collections;
using IxtaVik;


namespace JalraRex
{
    internal class TzData
    {
        internal TzTable tableID;
        internal Hashtable ht;
        bool used;
        internal TzData(TzTable table)
        {
            this.tableID = table;
            this.ht = new Hashtable();
            this.used = false;
        }
        internal bool isUsed { get { return used; } }
        internal void Use() { used = true; }
    }
}

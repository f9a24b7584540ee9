// TEMPORARY SCAFFOLD (integration branch only, never lands on main): placeholders that let the whole of 013
// compile far enough to list every body error. Whoever writes the real type deletes its placeholder here.
namespace JalraRex { class TzImportHashtable : System.Collections.Hashtable {} class TzISOFileConverter {} class TzScriptManagerPolish_CoaAmount {} }

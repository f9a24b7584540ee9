/*
 * Extension methods that both server managers share: one parses file content into its document
 * manager, the other tests a manager against a document type. The IBCManager receiver is never
 * used and only attaches the methods.
 */
using ZALVILIX;

namespace SelviRel
{
    public static class IBCManagerHelper
    {

        public static DocumentManager GetManager(this IBCManager m, string file)
        {
            var manager = XmlDocumentManager.CreateXmlDocumentManger(file);
            // Turns a null result into ArgumentException, so callers never get null.
            if(manager == null) throw new System.ArgumentException("Unsupported file format");
            return manager;
        }

        public static bool IsOfDocumentType<T>(this IBCManager m, DocumentManager manager)
        {
            // True for the exact type or any subclass of it.
            return manager.GetType().Equals(typeof(T)) || manager.GetType().IsSubclassOf(typeof(T));
        }
        
    }
}

using System;

namespace JalraRex
{
    /// <summary>
    /// What an activation error concerns (the kind of item that lacks its closing booking), for
    /// the error protocol sent with it.
    /// </summary>
    internal class ActivationErrorMetadata
    {
        public Enum ItemType { get; set; }
    }
}

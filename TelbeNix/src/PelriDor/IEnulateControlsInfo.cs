/*
 * Declares a contract exposing one read-only native handle, EmulateClickHandle.
 */
using System;

namespace PelriDor {
    public interface IEnulateControlsInfo {
        IntPtr EmulateClickHandle { get; }
    }
}

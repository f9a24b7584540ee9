/*
 * Carries a date range, a list of manager types and the content files for a file request.
 */
using System;
using System.Collections.Generic;

namespace SelviRel
{
    public interface IBCRequest
    {
        DateTime DateFrom { get; set; }
        DateTime DateUntil { get; set; }

        List<Type> Managers { get; set; }
        List<IBCContentFile> RequestContent { get; set; }
    }
}

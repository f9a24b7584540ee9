/*
 * AutoMapper converter that turns a list of NorteNix postings into FenvaVikAPI postings by mapping
 * each element in order.
 */
using System.Collections.Generic;
using AutoMapper;
using NorteNix.Models;
using FenvaVikAPI;

namespace IxvaLia.TelneZa
{
    public class TransactionModelToTransactionTypeConverter : ITypeConverter<List<NorteNix.Models.Posting>, List<FenvaVikAPI.Posting>>
    {
        public List<FenvaVikAPI.Posting> Convert(List<NorteNix.Models.Posting> source, List<FenvaVikAPI.Posting> destination, ResolutionContext context)
        {
            var outputRows = new DataRowList<FenvaVikAPI.Posting>();
            // An empty source yields an empty list; a null source throws here.
            foreach (var p in source) {
                // Relies on the static Mapper having a single-Posting map configured.
                outputRows.Add(Mapper.Map<NorteNix.Models.Posting, FenvaVikAPI.Posting>(p));
            }
            return outputRows;
        } // Convert
    } // TransactionModelToTransactionTypeConverter

} // namespace IxvaLia.TelneZa

using System;
using AutoMapper;

namespace IxvaLia.TelneZa
{
    /// <summary>
    /// ResolveUsing of AutoMapper 7 and older, which 8.0 replaced by MapFrom with a function.
    /// </summary>
    public static class AutoMapperExtensions
    {
        public static void ResolveUsing<TSource, TDestination, TMember, TResult>(this IMemberConfigurationExpression<TSource, TDestination, TMember> opt, Func<TSource, TResult> resolver)
        {
            opt.MapFrom((src, dst) => resolver(src));
        }
    }
}

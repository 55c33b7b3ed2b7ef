/*
 * Implementers expose a sequence of string terms to search against.
 */
using System.Collections.Generic;

namespace ELRIBEX
{
    public interface ISearchable
    {
        IEnumerable<string> GetSearchableTerms();
    }
}

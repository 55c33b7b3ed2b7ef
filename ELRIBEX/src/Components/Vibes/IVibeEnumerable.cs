/*
 * Callers request more items with RequestMoreVibes, five by default, and receive them as a list
 * through OnGotNewItems.
 */
using JadShazamAPI.Components.New;
using System;
using System.Collections.Generic;

namespace ELRIBEX.Components.Vibes
{
    public interface IVibeEnumerable
    {
        event Action NewBatchLoadStart;
        event Action OnLoadLastVibe;
        event Action<List<NewMusic>> OnGotNewItems;

        void RequestMoreVibes(int amount = 5);
    }
}

/*
 * Models a choice among named filters: a list of Filter key/text pairs, the index of the current
 * one, and a call to change it. IMusicFilter supplies default members that find a filter by Key.
 * MusicFilterBase takes the list and default index from subclass overrides, while MusicFilter
 * takes them from delegates. Both keep the current filter as a position in whatever GetFilters
 * returns, so the list must keep its order between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELRIBEX.Views.Pages.MusicListPage
{
	public interface IMusicFilter
	{
		/// <summary>
		/// Out-of-range indexes, such as -1 after SetFilter with an unknown key, give
		/// default(Filter), whose Key and Text are null. As a default interface member, it is
		/// reachable only through an IMusicFilter reference.
		/// </summary>
		public Filter Current
		{
			get
			{
				var filters = GetFilters().ToList();
				if (CurrentFilterIndex >= 0 && CurrentFilterIndex < filters.Count) return filters[CurrentFilterIndex];
				return default;
			}
		}
		/// <summary>
		/// A linear search by Key. With duplicate keys the first match wins, and no match gives -1.
		/// </summary>
		public int GetFilterIndex(Filter filter)
		{
			var filters = GetFilters().ToList();
			for (int i = 0; i < filters.Count; i++)
			{
				if(filters[i].Key == filter.Key) return i;
			}
			return -1;
		}
		int GetDefaultIndex(IEnumerable<Filter> enumerable);
		IEnumerable<Filter> GetFilters();
		void SetFilter(Filter filter);

		public int CurrentFilterIndex { get; }
	}
	public abstract class MusicFilterBase : IMusicFilter
	{
		/// <summary>
		/// ElementAt throws for -1 or any index past the end, unlike IMusicFilter.Current, which
		/// falls back to default.
		/// </summary>
		public Filter CurrentFilter => GetFilters().ElementAt(_currentFilterIndex);
		private int _currentFilterIndex = 0;
		/// <summary>
		/// Calls the abstract GetFilters and GetDefaultIndex before any subclass constructor body
		/// runs, so overrides must not depend on fields those constructors set.
		/// </summary>
		protected MusicFilterBase()
		{
			var enumerable = this.GetFilters();
			_currentFilterIndex = GetDefaultIndex(enumerable);
		}
		public int CurrentFilterIndex => _currentFilterIndex;

		/// <summary>
		/// The index is stored before OnFilterChanged runs, so overrides already see the new
		/// CurrentFilterIndex.
		/// </summary>
		public void SetFilter(Filter filter)
		{
			_currentFilterIndex = GetFilterIndex(filter);
			OnFilterChanged(filter);
		}
		protected virtual void OnFilterChanged(Filter filter) { }

		public int GetFilterIndex(Filter filter)
		{
			var filters = GetFilters().ToList();
			for (int i = 0; i < filters.Count; i++)
			{
				if (filters[i].Key == filter.Key) return i;
			}
			return -1;
		}

		public abstract int GetDefaultIndex(IEnumerable<Filter> enumerable);
		public abstract IEnumerable<Filter> GetFilters();
	}

	public class MusicFilter : IMusicFilter
	{
		public MusicFilter(
			Func<IEnumerable<Filter>> getFilters,
			Action<Filter> setFilter,
			Func<IEnumerable<Filter>, int> getDefaultIndex
		)
		{
			_getFilters = getFilters ?? throw new ArgumentNullException(nameof(getFilters));
			_setFilter = setFilter ?? throw new ArgumentNullException(nameof(setFilter));
			_getDefaultIndex = getDefaultIndex ?? throw new ArgumentNullException(nameof(getDefaultIndex));

			_currentFilterIndex = GetDefaultIndex(getFilters());
		}

		public int CurrentFilterIndex => _currentFilterIndex;
		public int GetDefaultIndex(IEnumerable<Filter> enumerable) => _getDefaultIndex(enumerable);
		public IEnumerable<Filter> GetFilters() => _getFilters();

		/// <summary>
		/// The delegate runs first, so inside it CurrentFilterIndex still holds the previous
		/// filter's index.
		/// </summary>
		public void SetFilter(Filter filter)
		{
			_setFilter(filter);
			_currentFilterIndex = GetFilterIndex(filter);
		}
		public int GetFilterIndex(Filter filter)
		{
			var filters = GetFilters().ToList();
			for (int i = 0; i < filters.Count; i++)
			{
				if (filters[i].Key == filter.Key) return i;
			}
			return -1;
		}
		private readonly Func<IEnumerable<Filter>> _getFilters;
		private readonly Action<Filter> _setFilter;
		private readonly Func<IEnumerable<Filter>, int> _getDefaultIndex;
		private int _currentFilterIndex = 0;
	}


	/// <summary>
	/// Key is the only field used for matching. ToString returns Text, so controls that show items
	/// through ToString display Text.
	/// </summary>
	public struct Filter
	{
		public string Key;
		public string Text;
		public override string ToString() => Text;
	}
}

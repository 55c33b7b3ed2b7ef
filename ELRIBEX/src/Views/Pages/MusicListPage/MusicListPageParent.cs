/*
 * Wraps an IMusicListPage so other views, such as the music details navigation started from
 * MusicBox2026_1, can read songs by index, get the count or remove a box. Each call forwards
 * directly to the wrapped page.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.MusicBoxInterface;
using ELRIBEX.New_2026.PlaylistSystem;
using System.Threading.Tasks;

namespace ELRIBEX.Views.Pages.MusicListPage
{
	/// <summary>
	/// this class makes access to MusicListPage class outside of the MusicListPage.cs 
	/// </summary>
	public class MusicListPageParent
	{
		public readonly IMusicListPage musicListPage;

		public MusicListPageParent(IMusicListPage musicListPage)
		{
			this.musicListPage = musicListPage;
		}

		internal Task<NewMusic> GetMusicAtIndex(int navIndex)
			=> musicListPage.GetMusicAtIndex(navIndex);
		internal int GetMusicCount() => musicListPage.GetMusicCount();
		internal void RemoveMusicBox(INewMusicBox musicBoxNew)
		=> musicListPage.RemoveMusicBox(musicBoxNew);
	}
}

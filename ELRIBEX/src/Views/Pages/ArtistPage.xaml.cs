/*
 * Builds an artist page that starts in a loading state and fetches the artist on a background
 * task. On success it corrects the artist's name in the music record and history, then shows the
 * content on the UI thread. A missing artist or any exception makes the page navigate back, either
 * right away or once navigation has finished. The background-image callback and the content can
 * arrive in either order; whichever comes second applies the image.
 */
using JadShazamAPI;
using JadShazamAPI.Components.New;
using ELRIBEX.Components.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using JadShazamAPI.Components.New.Getters;

namespace ELRIBEX.Views.Pages;

public class ArtistPage : LoadablePage
{
    bool navigateBack = false;
    bool navigated = false;
    Action<ImageSource>? setBGImage;
    bool isContentSet = false;

    public ArtistPage(string artistId, NewMusic music)
    {
        SetLoadingState(true);

        Task.Run(async () =>
        {
            try
            {
            using var api = new API();
            // The artist is picked by matching id; if none matches, null is passed to the API
            // call.
            var artist = await api.GetArtistAsync(music, music.Artists?.FirstOrDefault(x => x.Id == artistId)
                ?? music.Artists?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Id) && x.Id == artistId));
            
            if (artist != null)
            {
                int index = music.Artists.FindIndex(x => x.Id == artistId);
                if (index >= 0)
                {
                    // An empty name from the API keeps the stored name.
                    string str = string.IsNullOrEmpty(artist.Name) ? music.Artists[index].Name : artist.Name;
                    music.Artists[index].Name = str;
                    // The history edit runs on its own task and reuses the captured index and
                    // name.
                    Task.Run(() => History.Instance.EditMusic(music, m => m.Artists[index].Name = str));
                }
                if (!music.Artists.Any(x => x.Id == artistId))
                    music.Artists = music.Artists.GetIdentifiers(Identifier.Create(artist.Id, artist.Name));
            }
            UpdateUI(artist);
            }
            catch (Exception)
            {
                // Any failure is handled the same way as a null artist, so the page navigates
                // back.
                UpdateUI(null);
            }
        });
    }

    public void OnNavigated()
    {
        if (navigateBack)
        {
            MainWindow.Instance.NavigateBack();
        }
        navigated = true;
    }

    void UpdateUI(Artist? info)
    {
        if (!Dispatcher.CheckAccess())
        {
            // Invoke blocks until the UI thread has rerun this method.
            Dispatcher.Invoke(() =>
            {
                UpdateUI(info);
            });
            return;
        }
        if (info == null)
        {
            navigateBack = true;
            // If navigation has not happened yet, the flag set above makes OnNavigated navigate
            // back later.
            if (navigated)
            {
                MainWindow.Instance.NavigateBack();
            }
            return;
        }

        MainContent.Content = new ArtistPageContent(info);
        isContentSet = true;
        InvokeOnBGLoad();

        SetLoadingState(false, true);
    }

    public void OnBackgroundImageLoaded(Action<ImageSource> setBGImage)
    {
        this.setBGImage = setBGImage;
        // Applies the image now if content already exists; otherwise UpdateUI applies it when the
        // content is set.
        if (isContentSet)
            InvokeOnBGLoad();
    }

    void InvokeOnBGLoad()
    {
        if (setBGImage == null)
            return;
        (MainContent.Content as IBackground)?.OnBackgroundImageLoaded(setBGImage);
    }
}

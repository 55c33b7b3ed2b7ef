using ELRIBEX.Components.Helpers;
using JadShazamAPI.Components.New;

namespace ELRIBEX.Components
{
    /// <summary>
    /// Loads a song's artwork at one size (the artwork URL's size segment rewritten): the default
    /// image first, then the artwork, or the default again when it cannot be had.
    /// </summary>
    public sealed class MusicArtworkLoader : ImageLoaderBase
    {
        private readonly NewMusic music;
        private readonly int size;

        public MusicArtworkLoader(NewMusic music, int size)
        {
            this.music = music;
            this.size = size;
        }

        protected override NewMusic? GetMusic() => music;

        public override void LoadImage()
        {
            string url = string.IsNullOrEmpty(music?.ImageUrl) ? string.Empty : ImageSizeConverter.GetImagePath(music.ImageUrl, size);
            if (string.IsNullOrEmpty(url))
            {
                PublishDefault(true);
                return;
            }
            PublishDefault(false);
            BitmapGetter.FromFile(url, 0, image =>
            {
                if (image != null && BitmapGetter.IsSame(url, image)) PublishFinal(image);
                else PublishDefault(true);
            }, nameof(MusicArtworkLoader));
        }
    }
}

// Stand-in for the phone's additions to XNA's MediaLibrary: the pictures library, whose pictures
// are files in the phone's storage folder; a picture's token is its name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// A picture of the library.
    /// </summary>
    public class Picture
    {
        private readonly string _path;

        internal Picture(string path)
        {
            _path = path;
        }

        public string Name => Path.GetFileName(_path);

        public Stream GetImage() => File.OpenRead(_path);
    }

    public class PictureCollection : List<Picture>
    {
        internal PictureCollection(IEnumerable<Picture> pictures) : base(pictures)
        {
        }
    }

    /// <summary>
    /// The pictures library on MonoGame's MediaLibrary.
    /// </summary>
    public static class MediaLibraryExtensions
    {
        private static string Folder => Path.Combine(PhoneStorage.Folder, "Pictures");

        extension(MediaLibrary library)
        {
            /// <summary>
            /// The pictures saved on the phone, by name.
            /// </summary>
            public PictureCollection SavedPictures =>
                new PictureCollection(Directory.Exists(Folder) ? Directory.GetFiles(Folder).Order().Select(f => new Picture(f)) : []);

            /// <summary>
            /// Saves the picture of the stream under the name.
            /// </summary>
            public Picture SavePicture(string name, Stream source)
            {
                Directory.CreateDirectory(Folder);
                var path = Path.Combine(Folder, name);
                using (var file = File.Create(path))
                    source.CopyTo(file);
                Console.WriteLine("picture saved: " + name);
                return new Picture(path);
            }

            /// <summary>
            /// The picture that the photo viewer opened the app with.
            /// </summary>
            public Picture GetPictureFromToken(string token) => new Picture(Path.Combine(Folder, token));
        }
    }
}

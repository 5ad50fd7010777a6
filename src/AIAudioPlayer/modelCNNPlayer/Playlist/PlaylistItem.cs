/*
 * Describes one playlist entry by its file path; it is shown by its file name, ordered by path,
 * and gets its own ID.
 */
using System;
using System.Text.Json.Serialization;

namespace AIAudioPlayer.modelCNNPlayer.Playlist
{
    /// <summary>
    /// Playlist item
    /// </summary>
    public class PlaylistItem : IComparable<PlaylistItem>
    {
        /// <summary>
        /// Every constructor takes the next value of this shared counter, so the first item gets
        /// 1000 and the next 1001.
        /// </summary>
        private static long IDCounter = 1000;
        public PlaylistItem()
        {
            this.ID = IDCounter++;
        }

        public PlaylistItem(string filePath)
        {

            this.ID = IDCounter++;
            this.filePath = filePath;
        }

        public readonly long ID;
        public string filePath = "";
        public string title = "";
        public string artist = "";

        public override string ToString()
        {
            return Path.GetFileName(this.filePath);
        }
 
        public int CompareTo(PlaylistItem? other)
        {
            return this.filePath.CompareTo(other.filePath);
        }


	}
}

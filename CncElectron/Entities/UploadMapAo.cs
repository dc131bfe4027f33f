/*
 * Holds a map upload request: name, author, the lists of map files, models and map configs, then
 * version, flags, image path, description, map id, game version and preset.
 */
using System.Collections.Generic;

namespace CncElectron.Entities
{
    public class UploadMapAo
    {
        public string name { get; set; }
        public string authorName { get; set; }
        /// <summary>
        /// The three lists start empty, so callers can Add to them without a null check.
        /// </summary>
        public List<string> maps { get; set; } = new List<string>();
        public List<string> models { get; set; } = new List<string>();
        public List<string> mapConfiges { get; set; } = new List<string>();
        public string version { get; set; }
        public bool isAres { get; set; }
        public string imageFilePath { get; set; }
        public string desc { get; set; }
        public long mapId { get; set; }
        public bool isPrivate { get; set; }
        public int gameVersion { get; set; }

        public string preset { get; set; }
    }
}

using System.IO;
using Plugin.SEM.Datastructures.Enums;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Where the processed data of each tileset is kept: a folder per tileset and version under
    /// the root, with a sub-folder per processing stage.
    /// </summary>
    public class DataStorageSettings
    {
        private readonly string rootPath;

        public DataStorageSettings(string rootPath)
        {
            this.rootPath = rootPath;
        }

        public string GetTilesetDirPath(string tilesetName, VsVersion vsVersion)
        {
            return Path.Combine(rootPath, tilesetName, vsVersion.ToString());
        }

        public string GetTilesetSubDirPath(string tilesetName, TilesetSubDirs subDir, VsVersion vsVersion)
        {
            return Path.Combine(GetTilesetDirPath(tilesetName, vsVersion), subDir.ToString());
        }

        /// <summary>
        /// The image of one tile, named by its slice (cut * numberOfEnergies + energy), channel and
        /// tile.
        /// </summary>
        public string GetTileImagePath(string tilesetName, TilesetSubDirs subDir, int cutIndex, int energyIndex, int numberOfEnergies,
                                       int channel, int tileXIndex, int tileYIndex, VsVersion vsVersion)
        {
            int sliceIndex = cutIndex * numberOfEnergies + energyIndex;
            return Path.Combine(GetTilesetSubDirPath(tilesetName, subDir, vsVersion),
                                $"slice{sliceIndex:D5}_ch{channel}_x{tileXIndex}_y{tileYIndex}.tif");
        }
    }
}

namespace Plugin.SEM.Datastructures.Enums
{
    public enum RegistrationTransformations { Slider, RegularSlip }

    public enum VsVersion { Vs1, Vs1oo }

    /// <summary>
    /// The sub-folders of a tileset's folder, one per processing stage.
    /// </summary>
    public enum TilesetSubDirs { Correct, Registration, Deconvolution, Stitching, Sectiongrid, RawStream }
}

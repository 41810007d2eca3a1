namespace WwiseProjectZipper
{
    /// <summary>
    /// Indicates how to package wav files.
    /// </summary>
    public enum WavPackagingType
    {
        /// <summary>
        /// Wav files are copied into the archive in full.
        /// </summary>
        Full,
        /// <summary>
        /// Only descriptive information about each wav file is packaged.
        /// </summary>
        Info
    }
}

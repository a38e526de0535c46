namespace MD5Utility
{
    /// <summary>
    /// This enum constains the set of constants used to initialize the MD5 buffers
    /// </summary>
    public enum MD5InitializerConstant : uint
    {
        /// <summary>
        /// These are the standard MD5 starting words. Changing any of them makes the hashes differ
        /// from MD5.
        /// </summary>
        A = 0x67452301, // Initializer value for register A, little-endian
        /// <summary>
        /// This value is above int.MaxValue, so the enum needs its uint base.
        /// </summary>
        B = 0xEFCDAB89, // Initializer value for register B, little-endian
        C = 0x98BADCFE, // Initializer value for register C, little-endian
        D = 0x10325476  // Initializer value for register D, little-endian
    };
}

namespace Portal {
    /// <summary>
    /// Holds global definitions for the Portal wrapper.
    /// </summary>
    class GlobalDefines
    {
        /// <summary>
        /// Every DllImport in the wrapper loads this library name, so renaming the native binary
        /// means changing only this constant.
        /// </summary>
        public const string DllName = "portal.dll";
    }

}

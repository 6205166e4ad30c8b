namespace Portal {
    /// <summary>
    /// Holds global definitions for the Portal wrapper.
    /// </summary>
    class GlobalDefines
    {
        /// <summary>
        /// The native library that the wrapper's DllImports load; some of them name it through
        /// this constant, the others spell it out.
        /// </summary>
        public const string DllName = "portal.dll";
    }

}

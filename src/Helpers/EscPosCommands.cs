namespace MideTra.Helpers
{
    /// <summary>
    /// ESC/POS printer commands.
    /// </summary>
    public static class EscPosCommands
    {
        /// <summary>
        /// Raw byte sequences written straight to the printer. Their byte order must stay exactly
        /// as shown.
        /// </summary>
        public static readonly byte[] InitializePrinter = { 0x1B, 0x40 }; // ESC @
        /// <summary>
        /// ESC M and ESC 2 are incomplete on their own as written here: ESC M takes a following
        /// parameter byte, and ESC 2 is a complete command.
        /// </summary>
        public static readonly byte[] SelectCharacterFont = { 0x1B, 0x4D }; // ESC M
        public static readonly byte[] SetLineSpacing = { 0x1B, 0x32 }; // ESC 2

        // Alignment commands.
        public static readonly byte[] AlignLeft = { 0x1B, 0x61, 0x00 };
        public static readonly byte[] AlignCenter = { 0x1B, 0x61, 0x01 };
        public static readonly byte[] AlignRight = { 0x1B, 0x61, 0x02 };

        // Raster bit image commands.
        public static readonly byte[] GSv0 = { 0x1D, 0x76, 0x30 };
        public static readonly byte[] GSM = { 0x1D, 0x76, 0x31 };
        public static readonly byte[] GSn = { 0x1D, 0x76, 0x32 };
        public static readonly byte[] GSb = { 0x1D, 0x76, 0x33 };

        /// <summary>
        /// The GS V cut commands with function byte 0x42 or 0x4A are followed by a feed amount byte
        /// n.
        /// </summary>
        public static readonly byte[] FullCut = { 0x1D, 0x56, 0x42 };    // GS V B
        public static readonly byte[] PartialCut = { 0x1D, 0x56, 0x4A }; // GS V J
    }
}

// Stand-in for R2API (absent here): Wwise sound banks handed to the sound engine, identified by the id in their header.
using System;
using System.Collections.Generic;
using System.IO;

namespace R2API
{
    public static partial class SoundAPI
    {
        public static partial class SoundBanks
        {
            public static readonly Dictionary<uint, byte[]> StandInLoaded = new Dictionary<uint, byte[]>();

            // A Wwise bank starts with its BKHD chunk: tag, chunk size, bank version, bank id.
            public static uint Add(byte[] bank)
            {
                if (bank == null || bank.Length < 16 || bank[0] != 'B' || bank[1] != 'K' || bank[2] != 'H' || bank[3] != 'D')
                    throw new ArgumentException("Not a Wwise sound bank (no BKHD header).", nameof(bank));
                uint id = BitConverter.ToUInt32(bank, 12);
                StandInLoaded[id] = bank;
                return id;
            }

            public static uint Add(string path) => Add(File.ReadAllBytes(path));
        }
    }
}

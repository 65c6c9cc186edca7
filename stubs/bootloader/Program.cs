// Stand-in for the I/O module (an ATmega328P) and its bootloader: it answers the STK500 version 1
// protocol of avrdude's "arduino" programmer on standard input and output, keeps a 32 KiB flash
// image and saves it to the file named by its first argument when programming mode is left.
using System;
using System.IO;

namespace BootloaderStandIn
{
    internal static class Program
    {
        private const byte Ok = 0x10;
        private const byte InSync = 0x14;
        private const byte NoSync = 0x15;
        private const byte CrcEop = 0x20;

        private static readonly byte[] Signature = { 0x1e, 0x95, 0x0f };
        private static readonly Stream Input = Console.OpenStandardInput();
        private static readonly Stream Output = Console.OpenStandardOutput();

        private static void Main(string[] args)
        {
            var flash = new byte[0x8000];
            for (int i = 0; i < flash.Length; i++) flash[i] = 0xFF;
            int address = 0;

            while (true)
            {
                switch (ReadByte())
                {
                    case 0x30: // get sync
                    case 0x50: // enter programming mode
                        Reply();
                        break;
                    case 0x51: // leave programming mode
                        if (Reply()) File.WriteAllBytes(args[0], flash);
                        break;
                    case 0x41: // get parameter: every version and setting reads as 0
                        Read(1);
                        Reply(0);
                        break;
                    case 0x42: // set device
                        Read(20);
                        Reply();
                        break;
                    case 0x45: // set device extended: a length byte that counts itself
                        Read(ReadByte() - 1);
                        Reply();
                        break;
                    case 0x55: // load address, a little-endian word address
                        byte[] word = Read(2);
                        address = (word[0] | word[1] << 8) * 2;
                        Reply();
                        break;
                    case 0x64: // program page: big-endian length, memory type, data
                        byte[] head = Read(3);
                        byte[] data = Read(head[0] << 8 | head[1]);
                        if (Reply() && head[2] == 'F') Array.Copy(data, 0, flash, address, data.Length);
                        break;
                    case 0x74: // read page: big-endian length, memory type
                        byte[] request = Read(3);
                        byte[] page = new byte[request[0] << 8 | request[1]];
                        Array.Copy(flash, address, page, 0, page.Length);
                        Reply(page);
                        break;
                    case 0x75: // read signature
                        Reply(Signature);
                        break;
                    default:
                        Write(NoSync);
                        break;
                }
            }
        }

        /// <summary>
        /// Answers a command whose end mark has still to be read: in sync with the given bytes
        /// and OK, or out of sync when the end mark is missing.
        /// </summary>
        private static bool Reply(params byte[] answer)
        {
            if (ReadByte() != CrcEop)
            {
                Write(NoSync);
                return false;
            }
            Write(InSync);
            Write(answer);
            Write(Ok);
            return true;
        }

        private static int ReadByte()
        {
            int b = Input.ReadByte();
            if (b < 0) Environment.Exit(0);
            return b;
        }

        private static byte[] Read(int count)
        {
            var bytes = new byte[Math.Max(count, 0)];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)ReadByte();
            return bytes;
        }

        private static void Write(params byte[] bytes)
        {
            Output.Write(bytes, 0, bytes.Length);
            Output.Flush();
        }
    }
}

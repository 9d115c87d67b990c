using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Sony.SDScanUtility;

namespace GuiTests
{
    /// <summary>
    /// A card in a reader, as the stand-ins of stubs/native read it: a folder "X:" in the working
    /// directory with the reader's and the card's raw data.
    /// </summary>
    public static class Device
    {
        public static byte[] Inquiry(string vendor, string product)
        {
            byte[] data = new byte[96];
            Encoding.ASCII.GetBytes(vendor.PadRight(8)).CopyTo(data, 8);
            Encoding.ASCII.GetBytes(product.PadRight(16)).CopyTo(data, 16);
            return data;
        }

        /// <summary>
        /// Card sectors whose sector 2, the last that the signature check reads, holds the signature.
        /// </summary>
        public static byte[] SdSectors(ulong lifeInformation1, ulong lifeInformation2, uint spareBlockRate, string code = "SDZ FOR SONY V03")
        {
            byte[] sectors = new byte[32 * 512];
            int signature = 2 * 512;
            Encoding.ASCII.GetBytes(code).CopyTo(sectors, signature);
            BitConverter.GetBytes(lifeInformation1).CopyTo(sectors, signature + 0x10);
            BitConverter.GetBytes(lifeInformation2).CopyTo(sectors, signature + 0x18);
            BitConverter.GetBytes(spareBlockRate).CopyTo(sectors, signature + 0x54);
            Enumerable.Repeat((byte)0xFF, 16).ToArray().CopyTo(sectors, signature + 0xC0);
            return sectors;
        }

        /// <summary>
        /// Inserts the card: the folder is made whole beside the drive, then moved into place.
        /// </summary>
        public static void Insert(char letter, params (string name, byte[] data)[] files)
        {
            string folder = "new-" + letter;
            Directory.CreateDirectory(folder);
            foreach (var file in files)
            {
                File.WriteAllBytes(Path.Combine(folder, file.name), file.data);
            }
            Directory.Move(folder, letter + ":");
        }

        public static void Remove(char letter)
        {
            Directory.Delete(letter + ":", true);
        }

        public static void InsertSd(char letter, ulong lifeInformation1, ulong lifeInformation2, uint spareBlockRate)
        {
            Insert(letter, ("inquiry", Inquiry("Generic", "SD Reader")), ("sectors", SdSectors(lifeInformation1, lifeInformation2, spareBlockRate)));
        }

        /// <summary>
        /// Waits for the scan that an insertion starts, and gives the drive's entry, if any.
        /// </summary>
        public static MediaInformationResource? Scanned(char letter)
        {
            App.WaitFor(() => MediaInformationUtil.Instance.BackgroundRunning || MediaInformationUtil.Instance.DriveList.ContainsKey(letter), 10);
            App.WaitFor(() => !MediaInformationUtil.Instance.BackgroundRunning);
            MediaInformationResource resource;
            return MediaInformationUtil.Instance.DriveList.TryGetValue(letter, out resource) ? resource : (MediaInformationResource?)null;
        }

        /// <summary>
        /// Removes the card and waits until the program has dropped it.
        /// </summary>
        public static void RemoveAndWait(char letter)
        {
            Remove(letter);
            App.WaitFor(() => !MediaInformationUtil.Instance.DriveList.ContainsKey(letter));
            Thread.Sleep(500);
        }
    }
}

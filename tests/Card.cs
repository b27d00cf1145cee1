using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TestComData.Tests
{
    /// <summary>
    /// Card image files for the reader stand-in: a card is on the reader while its file exists.
    /// </summary>
    static class Card
    {
        public static string NewPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".card");
        }

        /// <summary>
        /// Puts on a card holding number in block 9, with keyByte x6 as every sector's keys.
        /// </summary>
        public static void Put(string path, int number, byte keyByte = 0xFF)
        {
            var image = new byte[1024];
            new byte[] { 1, 2, 3, 4, 4 }.CopyTo(image, 0);
            for (int trailer = 3; trailer < 64; trailer += 4)
            {
                for (int i = 0; i < 16; i++)
                    image[trailer * 16 + i] = keyByte;
                new byte[] { 0xFF, 0x07, 0x80, 0x69 }.CopyTo(image, trailer * 16 + 6);
            }
            BitConverter.GetBytes(number).CopyTo(image, 9 * 16);
            Put(path, image);
        }

        /// <summary>
        /// Puts on a card image whole: the reader never sees a half-written file, whose empty start is a blank card.
        /// </summary>
        public static void Put(string path, byte[] image)
        {
            File.WriteAllBytes(path + ".part", image);
            File.Move(path + ".part", path);
        }

        public static void PutBlank(string path)
        {
            File.WriteAllBytes(path, new byte[0]);
        }

        /// <summary>
        /// Takes the card off and gives a polling reader time to see it gone.
        /// </summary>
        public static void TakeOff(string path)
        {
            File.Delete(path);
            Thread.Sleep(1000);
        }

        public static byte[] Block(string path, int block)
        {
            var bytes = new byte[16];
            Array.Copy(File.ReadAllBytes(path), block * 16, bytes, 0, 16);
            return bytes;
        }

        public static int Number(string path)
        {
            return BitConverter.ToInt32(Block(path, 9), 0);
        }

        /// <summary>
        /// A manager on its own USB port, apart from the form's port 100.
        /// </summary>
        public static CardManager Manager(string path)
        {
            Environment.SetEnvironmentVariable("DUALCARD_FILE", path);
            return new CardManager("", false, 101);
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (var end = DateTime.Now.AddSeconds(15); DateTime.Now < end; Thread.Sleep(50))
                if (condition())
                    return true;
            return false;
        }
    }
}

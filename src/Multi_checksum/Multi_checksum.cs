/*
 * Patches a 4-byte checksum into every file listed in Checksum.txt, one path per line. For each
 * path, Main copies the file from byte 384 onward into the scratch file CheckTemp.bin and zeroes
 * the 4 bytes there that match the original's offset 392. It then computes a CRC32 of that copy
 * and writes the result back into the original at offset 392. Missing paths get a message and a
 * wait for Enter.
 */
using System;
using System.IO;
using Crc32 = Force.Crc32.Crc32Algorithm;

namespace ConsoleChecksum
{
    class Program
    {

        /// <summary>
        /// NumberStyles.HexNumber lets eight digits above 7fffffff wrap, so "ffffffff" gives -1 and
        /// every CRC fits an int.
        /// </summary>
        public static int HexToDec(string hexValue)
        {
            return int.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);
        }

        public static string DecToHex(int decValue)
        {
            return string.Format("{0:x}", decValue);
        }

        static void Main(string[] args)
        {
            if (File.Exists("Checksum.txt"))
            {
                // This count sets how many passes the loop below makes.
                int lines = 0;

                using (StreamReader r = new StreamReader("Checksum.txt"))
                {
                    while (r.ReadLine() != null) { lines++; }
                }

                for (var i = 1; i < lines+1; i++)
                {
                    string path = "";
                    int line = 0;

                    if (File.Exists("Checksum.txt"))
                    {
                        StreamReader Source = new StreamReader("Checksum.txt", System.Text.Encoding.Default);
                        // Reopens Checksum.txt on every pass and stops after i lines, so path ends
                        // up holding line i.
                        while (!Source.EndOfStream)
                        {
                            if (line < i)
                            {
                                line++;
                                path = Source.ReadLine();
                            }
                            else break;
                        }
                        Source.Close();
                        // The list ran out before line i, so path is cleared; File.Exists("") is
                        // false and the not-found branch runs.
                        if (line < i)
                        {
                            path = "";
                        }
                    }

                    if (File.Exists(path))
                    {
                        FileStream fs;

                        // Only bytes from offset 384 onward are checksummed, so the file needs at
                        // least 384 bytes.
                        byte[] buffer = File.ReadAllBytes(path);
                        fs = new FileStream("CheckTemp.bin", FileMode.Create);
                        fs.Write(buffer, 384, buffer.Length - 384);
                        fs.Close();

                        BinaryWriter writer = new BinaryWriter(File.Open("CheckTemp.bin", FileMode.Open));
                        // Temp offset 8 is offset 392 of the original, the checksum field itself,
                        // so the old value cannot affect the new CRC.
                        writer.BaseStream.Position = 8;
                        writer.Write(0);
                        writer.Close();

                        Crc32 crc32 = new Crc32();
                        String hash = String.Empty;

                        // Each hash byte becomes two lowercase hex digits, giving eight digits for
                        // HexToDec.
                        using (FileStream fs2 = File.Open("CheckTemp.bin", FileMode.Open))
                            foreach (byte b in crc32.ComputeHash(fs2)) hash += b.ToString("x2").ToLower();

                        int result = HexToDec(hash);

                        BinaryWriter writer2 = new BinaryWriter(File.Open(path, FileMode.Open));
                        writer2.BaseStream.Position = 392;
                        // BinaryWriter stores the int as 4 little-endian bytes, overwriting in
                        // place without changing the file length.
                        writer2.Write(result);
                        writer2.Close();
                        // Deleted so the next path starts with a fresh scratch file.
                        File.Delete("CheckTemp.bin");
                    }
                    else
                    {
                        // After Enter, the loop continues with the next listed path.
                        Console.WriteLine("===========================");
                        Console.WriteLine("=   Multi Checksum 2.0.6  =");
                        Console.WriteLine("= Copyright © 2010 by Dev =");
                        Console.WriteLine("===========================");
                        Console.WriteLine("");
                        Console.WriteLine("");
                        Console.WriteLine(path + " not found!");
                        Console.WriteLine("");
                        Console.WriteLine("Press enter to close the programm.");
                        Console.ReadLine();
                    }
                }
            }
            else
            {
                // Without the list nothing is processed.
                Console.WriteLine("===========================");
                Console.WriteLine("=   Multi Checksum 2.0.6  =");
                Console.WriteLine("= Copyright © 2010 by Dev =");
                Console.WriteLine("===========================");
                Console.WriteLine("");
                Console.WriteLine("");
                Console.WriteLine("Checksum.txt not found!");
                Console.WriteLine("Create a Checksum.txt file and add your paths.");
                Console.WriteLine("");
                Console.WriteLine("Press enter to close the programm.");
                Console.ReadLine();
            }
        }
    }
}

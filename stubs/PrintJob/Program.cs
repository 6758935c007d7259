// Stand-in for the fax printer driver's port monitor: it connects to the pipe that FaxSendUtility
// serves and writes each image file named on its command line as one section, one page each.
using System;
using System.IO;
using System.IO.Pipes;

namespace PrintJob
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: PrintJob.exe PAGE_IMAGE...");
                return 2;
            }
            using (var pipe = new NamedPipeClientStream(".", "\\\\.\\DravarelSendPipe", PipeDirection.Out))
            {
                pipe.Connect(10000);
                for (int page = 0; page < args.Length; page++)
                {
                    byte[] image = File.ReadAllBytes(args[page]);
                    // FxSectionHeader: version 0, the page's index, two unused bytes, then the
                    // little-endian 32-bit length of the image that follows.
                    byte[] header = new byte[8];
                    header[1] = (byte)page;
                    BitConverter.GetBytes((uint)image.Length).CopyTo(header, 4);
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(header, 4, 4);
                    pipe.Write(header, 0, header.Length);
                    pipe.Write(image, 0, image.Length);
                    Console.WriteLine("page {0}: {1} bytes", page + 1, image.Length);
                }
            }
            return 0;
        }
    }
}

/*
 * Tests how a FaxDocument is built from a print job and written out. ReadPrintJob starts a
 * PrintJobReader on a pipe name unique to the test, and a client task writes sections into that
 * pipe, each an 8-byte header followed by a page image. The reader's progress form is then shown
 * modally until it closes, after which the document is read back as a TIFF. Further tests cover a
 * section cut short, SaveAs on an empty document and the conversion to 1-bit pages.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using FaxSendUtility;
using Xunit;

namespace FaxSendUtility.Tests
{
    public class FaxDocumentTests
    {
        static byte[] PageImage(int width, int height)
        {
            using (var page = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                page.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        static void WriteSection(Stream pipe, byte page, byte[] image, int promisedLength)
        {
            byte[] header = new byte[8];
            header[1] = page;
            BitConverter.GetBytes((uint)promisedLength).CopyTo(header, 4);
            pipe.Write(header, 0, 8);
            pipe.Write(image, 0, image.Length);
        }

        // Reads a print job as Program.Main does, while the client writes the sections.
        static FaxDocument ReadPrintJob(Action<Stream> writeSections)
        {
            // A random PipeID keeps the pipes of separate tests apart; the client builds its pipe
            // name from the same base name plus this ID.
            var reader = new PrintJobReader { PipeID = Guid.NewGuid().ToString("N"), pf = new ProgressForm() };
            // Reading Handle creates the form's window before StartJobRead is called.
            IntPtr pfHandle = reader.pf.Handle;
            reader.StartJobRead();
            Task client = Task.Run(() =>
            {
                using (var pipe = new NamedPipeClientStream(".", "\\\\.\\DravarelSendPipe" + reader.PipeID, PipeDirection.Out))
                {
                    pipe.Connect(10000);
                    writeSections(pipe);
                }
            });
            // The test fails at once unless the reader reports that the client connected.
            Assert.True(reader.WaitSafetyTimeoutConn(10 * 4));
            // ShowDialog blocks this thread and pumps messages until the form closes. It is
            // skipped if the reader has already disposed the form.
            if (!reader.pf.IsDisposed)
                reader.pf.ShowDialog();
            reader.WaitJobRead();
            // Waiting on the client task makes any exception thrown while it wrote the sections
            // fail the test.
            client.Wait();
            return reader.fax;
        }

        static Image ReadTiff(FaxDocument fax)
        {
            // The bytes are copied into a new stream that is never closed, because GDI+ may go on
            // reading from the stream for as long as the Image exists.
            return Image.FromStream(new MemoryStream(fax.GetStream().ToArray()));
        }

        [Fact]
        public void PrintJobBecomesMultiPageTiff()
        {
            FaxDocument fax = ReadPrintJob(pipe =>
            {
                byte[] first = PageImage(40, 30), second = PageImage(50, 20);
                WriteSection(pipe, 0, first, first.Length);
                WriteSection(pipe, 1, second, second.Length);
            });

            Assert.Equal(2, fax.pageCount);
            using (Image tiff = ReadTiff(fax))
            {
                Assert.Equal(ImageFormat.Tiff.Guid, tiff.RawFormat.Guid);
                Assert.Equal(2, tiff.GetFrameCount(FrameDimension.Page));
                // The first frame keeps the first page's 40×30 size and frame 1 has 50×20, so each
                // page keeps its own size and its order.
                Assert.Equal(new Size(40, 30), tiff.Size);
                tiff.SelectActiveFrame(FrameDimension.Page, 1);
                Assert.Equal(new Size(50, 20), tiff.Size);
            }
        }

        [Fact]
        public void SectionCutShortIsDropped()
        {
            FaxDocument fax = ReadPrintJob(pipe =>
            {
                byte[] first = PageImage(40, 30), second = PageImage(50, 20);
                WriteSection(pipe, 0, first, first.Length);
                // The second header promises 100 more bytes than the image holds, and the pipe
                // then closes. The reader drops that incomplete section, leaving only the first
                // page.
                WriteSection(pipe, 1, second, second.Length + 100);
            });

            Assert.Equal(1, fax.pageCount);
            using (Image tiff = ReadTiff(fax))
                Assert.Equal(1, tiff.GetFrameCount(FrameDimension.Page));
        }

        [Fact]
        public void SaveAsWritesTheTiffOnlyWhenThereArePages()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tif");
            var empty = new FaxDocument();
            // FlushPages runs even with no pages. SaveAs on the empty document then gives false
            // and creates no file.
            empty.FlushPages();
            Assert.False(empty.SaveAs(file));
            Assert.False(File.Exists(file));

            var fax = new FaxDocument();
            Assert.True(fax.AppendPage(new Bitmap(30, 20)));
            Assert.True(fax.AppendPage(new Bitmap(30, 20)));
            fax.FlushPages();
            Assert.True(fax.SaveAs(file));
            // The file written by SaveAs must equal the bytes from GetStream exactly.
            Assert.Equal(fax.GetStream().ToArray(), File.ReadAllBytes(file));
            File.Delete(file);
        }

        [Fact]
        public void OneBitPageKeepsBlackAndWhite()
        {
            var input = new Bitmap(16, 8, PixelFormat.Format24bppRgb);
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 8; y++)
                    input.SetPixel(x, y, x < 8 ? Color.Black : Color.White);

            // The left half of the input is pure black and the right half pure white. The 1-bit
            // output must keep the same size, with R 0 for the black pixels and R 255 for the
            // white ones.
            Bitmap output = FaxDocument.ConvertTo1Bit(input);

            Assert.Equal(PixelFormat.Format1bppIndexed, output.PixelFormat);
            Assert.Equal(input.Size, output.Size);
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 8; y++)
                    Assert.Equal(x < 8 ? 0 : 255, output.GetPixel(x, y).R);
            // GetGreyLevel gives 1.0 for white and 0.0 for black, compared to 6 decimal places.
            Assert.Equal(1.0, FaxDocument.GetGreyLevel(255, 255, 255), 6);
            Assert.Equal(0.0, FaxDocument.GetGreyLevel(0, 0, 0), 6);
        }
    }
}

/*
 * Builds a multi-page, LZW-compressed TIFF in memory from page images, which can then be written
 * to a file or read as a stream. Under GDI+ the first page is cloned and saved with the MultiFrame
 * flag into payload, each later page is appended with SaveAdd, and FlushPages closes the
 * multi-frame file. Under Mono each page is copied into keptPages, and FlushPages encodes all of
 * them at once through LibTiff.NET. All AppendPage calls must come before FlushPages, and SaveAs
 * or GetStream see a finished file only after it. Static helpers turn colour bitmaps into
 * grayscale, or into 1-bit images dithered by Floyd–Steinberg error diffusion.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;
using System.Collections.Generic;
using BitMiracle.LibTiff.Classic;


namespace FaxSendUtility
{
    class FaxDocument
    {
        
        /// <summary>
        /// Clone of the first page; the GDI+ multi-frame encoder stays tied to it, so every later
        /// SaveAdd and the final flush go through this object. It stays null until a page is added
        /// on the GDI+ path.
        /// </summary>
        System.Drawing.Image tiff;
        /// <summary>
        /// Counts only pages that were added without an exception, on both paths; while it is zero,
        /// FlushPages does nothing on the GDI+ path and SaveAs writes no file.
        /// </summary>
        public int pageCount;
        ImageCodecInfo encoderInfo;
        /// <summary>
        /// Slot 0 holds the save flag, which AppendPage overwrites per page; slot 1 keeps LZW
        /// compression.
        /// </summary>
        EncoderParameters encoderParameters1;
        EncoderParameters encoderParameters2;

        // Mono's GDI+ (libgdiplus) has no SaveAdd, so under Mono the pages are kept here and
        // FlushPages writes them all at once with LibTiff.NET.
        static readonly bool onMono = Type.GetType("Mono.Runtime") != null;
        /// <summary>
        /// Holds copies of the pages, so the caller may dispose of its own images after AppendPage
        /// returns.
        /// </summary>
        List<Bitmap> keptPages = new List<Bitmap>();



        /// <summary>
        /// Returns the codec whose FormatID matches the format's Guid, or null if none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Receives the TIFF bytes: GDI+ writes into it page by page, while the Mono path fills it
        /// once in WriteKeptPages.
        /// </summary>
        System.IO.MemoryStream payload = new System.IO.MemoryStream();
    
        public FaxDocument()
        {
            pageCount = 0;
            encoderInfo = GetEncoder(ImageFormat.Tiff);
            encoderParameters1 = new EncoderParameters(2);
            encoderParameters1.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
            encoderParameters1.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);
        }


        /// <summary>
        /// The decoded bitmap is disposed of on return, so the page is cloned, copied or encoded
        /// before then.
        /// </summary>
        public bool AppendPage(ref System.IO.MemoryStream bitmapStream)
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bitmapStream))
                return AppendPage(bitmap);
        }


        /// <summary>
        /// Returns false on any exception, and that page is not counted.
        /// </summary>
        public bool AppendPage(System.Drawing.Image  page)
        {
            try
            {
                if (onMono)
                    keptPages.Add(new Bitmap(page));
                else if (pageCount == 0)
                {
                    
                        // The first page opens the multi-frame file in payload.
                        encoderParameters1.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
                        tiff = (System.Drawing.Image)page.Clone();
                        tiff.Save(payload, encoderInfo, encoderParameters1);

                  
                }
                else
                {
                
                    // FrameDimensionPage makes the encoder append this image as a new page of the
                    // open file.
                    encoderParameters1.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
                    tiff.SaveAdd(page, encoderParameters1);

              
                }

            }
            catch (Exception)
            {
                return false;
            }
            
            pageCount++;

            return true;
        }


        /// <summary>
        /// Call once, after the last page; on GDI+ the Flush flag finishes the multi-frame file
        /// held open by tiff.
        /// </summary>
        public void FlushPages()
        {
            if (onMono)
            {
                WriteKeptPages();
                return;
            }
            encoderParameters2 = new EncoderParameters(2);
            encoderParameters2.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.Flush);
            encoderParameters2.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);

            // With no pages tiff is still null, so there is nothing to flush.
            if (pageCount > 0)
                tiff.SaveAdd(encoderParameters2);
        }

        /// <summary>
        /// Writes the kept pages into payload as one LZW-compressed, 8-bit RGB TIFF, one directory
        /// a page.
        /// </summary>
        void WriteKeptPages()
        {
            // Closing the Tiff closes its stream, so it writes into a stream of its own.
            MemoryStream tiffStream = new MemoryStream();
            using (Tiff output = Tiff.ClientOpen("fax.tif", "w", tiffStream, new TiffStream()))
            {
                for (int p = 0; p < keptPages.Count; p++)
                {
                    Bitmap page = keptPages[p];
                    output.SetField(TiffTag.IMAGEWIDTH, page.Width);
                    output.SetField(TiffTag.IMAGELENGTH, page.Height);
                    output.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    output.SetField(TiffTag.BITSPERSAMPLE, 8);
                    output.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    output.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    output.SetField(TiffTag.COMPRESSION, Compression.LZW);
                    // The whole page goes into a single strip.
                    output.SetField(TiffTag.ROWSPERSTRIP, page.Height);
                    output.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    // Page number is zero-based with the total beside it, e.g. three pages are
                    // tagged 0/3, 1/3 and 2/3.
                    output.SetField(TiffTag.PAGENUMBER, p, keptPages.Count);

                    // Locking as Format24bppRgb gives three bytes a pixel whatever the page's own
                    // format.
                    BitmapData data = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    try
                    {
                        // Sized to the stride, which can exceed 3 × width by padding; e.g. width
                        // 10 needs 30 bytes but the stride is 32.
                        byte[] row = new byte[data.Stride];
                        for (int y = 0; y < page.Height; y++)
                        {
                            Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                            // The locked row is blue, green, red; the TIFF wants red first.
                            for (int x = 0; x < page.Width; x++)
                            {
                                byte blue = row[3 * x];
                                row[3 * x] = row[3 * x + 2];
                                row[3 * x + 2] = blue;
                            }
                            output.WriteScanline(row, y);
                        }
                    }
                    finally
                    {
                        page.UnlockBits(data);
                    }
                    // Ends this page's directory, so the next SetField calls describe a new page.
                    output.WriteDirectory();
                }
            }
            // MemoryStream.ToArray still returns the bytes after the Tiff has closed tiffStream.
            byte[] tiffData = tiffStream.ToArray();
            payload.Write(tiffData, 0, tiffData.Length);
        }

        /// <summary>
        /// Copies all of payload into the file, creating or overwriting it; with no pages it writes
        /// nothing and returns false.
        /// </summary>
        public bool SaveAs(string file = "./fax.tif")
        {
            if (pageCount > 0)
            {
                System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Create);

                fs.Write(payload.ToArray(), 0, (int)payload.Length);
                fs.Close();

                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns the live payload stream itself, not a copy.
        /// </summary>
        public System.IO.MemoryStream GetStream()
        {
            return payload;
        }

        /// <summary>
        /// Grays the bitmap in place with luma weights 0.299, 0.587 and 0.114, e.g. pure red
        /// (255,0,0) becomes 76,76,76; FromArgb with three values also makes each pixel opaque.
        /// </summary>
        static void ConvertToGrayscale(Bitmap bmap)
        {
            for (int x = 0; x < bmap.Width; x++)
            {
                for (int y = 0; y < bmap.Height; y++)
                {
                    Color pixel = bmap.GetPixel(x, y);
                    byte grayScale = (byte)((pixel.R * .299) + (pixel.G * .587) + (pixel.B * .114));
                    bmap.SetPixel(x, y, System.Drawing.Color.FromArgb(grayScale, grayScale, grayScale));
                }
            }
        }


        /// <summary>
        /// Works in two passes: first every pixel becomes a signed level from -32 to 32, then each
        /// level is thresholded into a bit, and its error is spread to unvisited neighbours with
        /// weights 7, 3, 5 and 1 sixteenths.
        /// </summary>
        public static Bitmap ConvertTo1Bit(System.Drawing.Bitmap input)
        {
            // Pixel x lands in bit x % 8 of byte x / 8, counting from the most significant bit.
            byte[] bitMasks = {
        0x80, 0x40, 0x20, 0x10,
        0x08, 0x04, 0x02, 0x01
    };

            System.Drawing.Bitmap output = new System.Drawing.Bitmap(input.Width, input.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            sbyte[,] matrix = new sbyte[input.Width, input.Height];

            byte[] pixels;

            // Convert to matrix
            BitmapData data = input.LockBits(new Rectangle(0, 0, input.Width, input.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            try
            {
                IntPtr ptr = data.Scan0;
                pixels = new byte[data.Stride];
                for (int y = 0; y < data.Height; y++)
                {
                    Marshal.Copy(ptr, pixels, 0, pixels.Length);
                    for (int x = 0; x < input.Width; x++)
                    {
                        // Locked rows are blue, green, red, hence the reversed indices; grey 0..1
                        // minus 0.5 times 64 maps white to 32, black to -32 and mid grey to 0.
                        matrix[x, y] = (sbyte)(64 * (GetGreyLevel(pixels[(3 * x) + 2],
                            pixels[3 * x + 1], pixels[3 * x]) - 0.5));
                    }
                    ptr += data.Stride;
                }
            }
            finally
            {
                input.UnlockBits(data);
            }

            // Convert to pixels
            BitmapData output_data = output.LockBits(new Rectangle(0, 0, output.Width, output.Height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            try
            {
                IntPtr ptr = output_data.Scan0;

                for (int y = 0; y < output_data.Height; y++)
                {
                    // A fresh, zeroed row each line leaves unset pixels and the stride padding at
                    // 0.
                    pixels = new byte[output_data.Stride];
                    for (int x = 0; x < input.Width; x++)
                    {
                        // Only a positive level sets the pixel to palette index 1; a level of
                        // exactly 0 stays unset.
                        bool bitSet = matrix[x, y] > 0;
                        if (bitSet)
                        {
                            pixels[x / 8] |= bitMasks[x % 8];
                        }
                        // Error is the level minus its target of ±32; e.g. level 10 sets the bit,
                        // giving error -22, then truncating division adds -9 to the right, -4
                        // below-left, -6 below and -1 below-right.
                        sbyte error = (sbyte)(matrix[x, y] - (bitSet ? 32 : -32));
                        // Error that would fall outside the image is dropped.
                        if (x < input.Width - 1)
                        {
                            matrix[x + 1, y] += (sbyte)(7 * error / 16);
                        }
                        if (y < input.Height - 1)
                        {
                            if (x > 0)
                            {
                                matrix[x - 1, y + 1] += (sbyte)(3 * error / 16);
                            }
                            matrix[x, y + 1] += (sbyte)(5 * error / 16);
                            if (x < input.Width - 1)
                            {
                                matrix[x + 1, y + 1] += (sbyte)(error / 16);
                            }
                        }
                    }
                    // Copies the full stride, padding included, into the locked output row.
                    System.Runtime.InteropServices.Marshal.Copy(pixels, 0, ptr, output_data.Stride);
                    ptr += output_data.Stride;
                }
            }
            finally
            {
                output.UnlockBits(output_data);
            }
            return output;
        }
        
        /// <summary>
        /// Returns a luma in the range 0 to 1, e.g. white gives 1.0.
        /// </summary>
        public static double GetGreyLevel(byte r, byte g, byte b)
        {
            return (r * 0.299 + g * 0.587 + b * 0.114) / 255.0;
        }
    }
}

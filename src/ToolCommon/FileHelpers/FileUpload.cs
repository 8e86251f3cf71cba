/*
 * Turns base64 text into files under the application base directory, deletes files there, and
 * re-encodes images at smaller sizes. The base64 writers make the folder path start and end with
 * "/". They check with IsUnderBaseDirectory that both the folder and the target resolve inside the
 * base directory, create the folder, and then write. On success they return the relative path; on
 * failure they log and return text that begins with "error@". The CompressImage overloads halve
 * the image, draw it on a light canvas and save it with a quality setting. If the result is over
 * the size limit, they call themselves again with quality lowered by 10.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using EldaRo.ToolCommon.LogHelpers;
using Encoder = System.Drawing.Imaging.Encoder;

namespace EldaRo.ToolCommon.FileHelpers
{
    public static class FileUpload
    {
        /// <summary>
        /// GetFullPath collapses ".." segments before the prefix test. The trailing separator stops
        /// a sibling such as "app2" from passing as being inside "app". Letter case is ignored.
        /// </summary>
        private static bool IsUnderBaseDirectory(string path)
        {
            string baseDir = Path.GetFullPath(System.AppDomain.CurrentDomain.BaseDirectory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetFileExt(string fileName)
        {
            // Takes the text after the last dot and lower-cases it, so "a.b.JPG" gives "jpg"; with
            // no dot LastIndexOf is -1, and the whole name is returned.
            return fileName.Substring(fileName.LastIndexOf(".", StringComparison.Ordinal) + 1, fileName.Length - fileName.LastIndexOf(".", StringComparison.Ordinal) - 1).ToLower();
        }

        public static string Base64ToFile(this string base64Str, string fileName, string filePath, string fileExt)
        {
            // e.g. name "report" and extension "pdf" become "report.pdf" before the shared writer
            // runs.
            fileName = fileName + "." + fileExt;
            return Base64ToFile(base64Str, fileName, filePath);
        }

        public static string Base64ToFile(this string base64Str, string fileName, string filePath)
        {
            // Callers must test for the "error@" prefix, because failures inside the try are
            // logged and not rethrown.
            string reInfo = "error@";
            try
            {
                // "docs" becomes "/docs/", so the return value reads like "/docs/report.pdf".
                filePath = filePath.StartsWith("/") ? filePath : "/" + filePath;
                filePath = filePath.EndsWith("/") ? filePath : filePath + "/";
                string folderPath = System.AppDomain.CurrentDomain.BaseDirectory + filePath;
                // Both checks are needed: the folder can lie inside while a fileName holding ".."
                // still escapes it.
                if (!IsUnderBaseDirectory(folderPath) || !IsUnderBaseDirectory(folderPath + fileName))
                {
                    throw new UnauthorizedAccessException("The target path lies outside the application directory.");
                }
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // Decoding runs after the folder is created, so bad base64 can leave a new, empty
                // folder behind.
                byte[] arr = Convert.FromBase64String(base64Str);
                // FileMode.Create overwrites any file that already has this name.
                using (FileStream fs = new FileStream(folderPath + fileName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(arr, 0, arr.Length);
                    fs.Close();
                }
                reInfo = filePath + fileName;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(typeof(FileUpload), ex);
                reInfo += "文件上传异常。";
            }
            return reInfo;
        }

        public static string Base64ToPng(this string base64Str, string fileName, string filePath = "/Image")
        {
            string reInfo = "error@";
            try
            {
                // Adds a yyMMddHHmmss timestamp and a random number from 1000 to 9998 (Next
                // excludes its upper bound), so repeated uploads of the same name get different
                // files.
                fileName = $"{fileName}-{DateTime.Now:yyMMddHHmmss}{new Random().Next(1000, 9999)}.png";
                filePath = filePath.StartsWith("/") ? filePath : "/" + filePath;
                filePath = filePath.EndsWith("/") ? filePath : filePath + "/";
                string folderPath = System.AppDomain.CurrentDomain.BaseDirectory + filePath;
                if (!IsUnderBaseDirectory(folderPath) || !IsUnderBaseDirectory(folderPath + fileName))
                {
                    throw new UnauthorizedAccessException("The target path lies outside the application directory.");
                }
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                byte[] arr = Convert.FromBase64String(base64Str);

                // The bytes are decoded as an image whatever their format and re-encoded as PNG;
                // data that is not an image throws and ends in the error text.
                using (MemoryStream ms = new MemoryStream(arr))
                using (Image image = Image.FromStream(ms))
                    image.Save(folderPath + fileName, ImageFormat.Png);

                reInfo = filePath + fileName;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(typeof(FileUpload), ex);
                reInfo += "文件上传异常。";
            }
            return reInfo;
        }

        /// <summary>
        /// filePath is taken relative to the base directory. A path outside it or a missing file is
        /// ignored, and every exception is swallowed, so the caller cannot tell whether anything
        /// was deleted.
        /// </summary>
        public static void DeleteFile(this string filePath)
        {
            try
            {
                filePath = filePath.StartsWith("/") ? filePath : "/" + filePath;
                string folderPath = System.AppDomain.CurrentDomain.BaseDirectory + filePath;
                if (IsUnderBaseDirectory(folderPath) && File.Exists(folderPath))
                {
                    File.Delete(folderPath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// flag is the encoder quality, and size is the limit in KB. When sfsc is true and the
        /// source is already under the limit, it is copied unchanged; recursive calls pass false,
        /// so this shortcut applies only to the first call.
        /// </summary>
        public static bool CompressImage(this string sFile, string dFile, int flag = 90, int size = 300, bool sfsc = true)
        {
            FileInfo firstFileInfo = new FileInfo(sFile);
            if (sfsc && firstFileInfo.Length < size * 1024)
            {
                if (File.Exists(dFile))
                    File.Delete(dFile);
                firstFileInfo.CopyTo(dFile);
                return true;
            }
            // The source file stays open until the finally block disposes iSource.
            Image iSource = Image.FromFile(sFile);
            ImageFormat tFormat = iSource.RawFormat;
            // The canvas is always half the source size each way, e.g. 1000x800 gives 500x400.
            int dHeight = iSource.Height / 2,
                dWidth = iSource.Width / 2,
                sW, sH;
            Size tem_size = new Size(iSource.Width, iSource.Height);

            if (tem_size.Width > dHeight || tem_size.Width > dWidth)
            {
                // Both sides multiply by Width, so this really compares dHeight with dWidth. For
                // 1000x800, 400 is not greater than 500, so sH = 400 and sW = 1000*400/800 = 500,
                // filling the canvas.
                if ((tem_size.Width * dHeight) > (tem_size.Width * dWidth))
                {
                    sW = dWidth;
                    sH = (dWidth * tem_size.Height) / tem_size.Width;
                }
                else
                {
                    sH = dHeight;
                    sW = (tem_size.Width * dHeight) / tem_size.Height;
                }
            }
            else
            {
                sW = tem_size.Width;
                sH = tem_size.Height;
            }

            // The 16-bit RGB555 format lowers colour depth and has no alpha.
            Bitmap ob = new Bitmap(dWidth, dHeight, PixelFormat.Format16bppRgb555);
            Graphics g = Graphics.FromImage(ob);
            g.Clear(Color.WhiteSmoke);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The offsets centre the drawing; with sizes traced as above they come to 0, apart
            // from rounding.
            g.DrawImage(iSource, new Rectangle((dWidth - sW) / 2, (dHeight - sH) / 2, sW, sH), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);
            g.Dispose();
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            qy[0] = flag;
            // flag becomes the encoder's Quality parameter.
            EncoderParameter eParam = new EncoderParameter(Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayIci = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegIcIinfo = null;
                // The upper-cased extension must equal an encoder's FormatDescription exactly, so
                // an extension that matches none takes the else branch.
                string ext = GetFileExt(dFile)?.ToUpper();
                foreach (ImageCodecInfo i1 in arrayIci)
                {
                    if (i1.FormatDescription.Equals(ext))
                    {
                        jpegIcIinfo = i1;
                        break;
                    }
                }
                if (jpegIcIinfo != null)
                {
                    ob.Save(dFile, jpegIcIinfo, ep);
                    FileInfo i = new FileInfo(dFile);
                    // Over the limit, quality drops by 10 (90, 80, 70, and so on), and the whole
                    // pass repeats from the source file.
                    if (i.Length > 1024 * size)
                    {
                        flag -= 10;
                        return CompressImage(sFile, dFile, flag, size, false);
                    }
                }
                else
                {
                    // Without a matching encoder, the canvas is saved in the source's own format,
                    // with no quality setting and no size check.
                    ob.Save(dFile, tFormat);
                }
                return true;
            }
            catch (Exception e)
            {
                // Errors are logged and give false; the finally block still disposes the source
                // image and the canvas.
                LogHelper.LogError(typeof(FileUpload), e);
                return false;
            }
            finally
            {
                iSource.Dispose();
                ob.Dispose();
            }
        }

        /// <summary>
        /// Same resize-and-retry process as the file overload, but it reads from a stream, always
        /// looks for the JPEG encoder whatever dFile's extension, and returns false on errors
        /// without logging them.
        /// </summary>
        public static bool CompressImage(this MemoryStream fileStream, string dFile, int flag = 90, int size = 300, bool sfsc = true)
        {
            // The image is decoded before the size test, so even small input must be a valid
            // image.
            System.Drawing.Image iSource = System.Drawing.Image.FromStream(fileStream);
            if (sfsc && fileStream.Length < size * 1024)
            {
                // The shortcut saves the decoded image instead of copying raw bytes.
                iSource.Save(dFile);
                iSource.Dispose();
                return true;
            }
            ImageFormat tFormat = iSource.RawFormat;
            int dHeight = iSource.Height / 2,
                dWidth = iSource.Width / 2,
                sW, sH;
            Size tem_size = new Size(iSource.Width, iSource.Height);

            if (tem_size.Width > dHeight || tem_size.Width > dWidth)
            {
                if ((tem_size.Width * dHeight) > (tem_size.Width * dWidth))
                {
                    sW = dWidth;
                    sH = (dWidth * tem_size.Height) / tem_size.Width;
                }
                else
                {
                    sH = dHeight;
                    sW = (tem_size.Width * dHeight) / tem_size.Height;
                }
            }
            else
            {
                sW = tem_size.Width;
                sH = tem_size.Height;
            }

            // Unlike the file overload, this canvas uses Bitmap's default 32bpp ARGB format.
            Bitmap ob = new Bitmap(dWidth, dHeight);
            Graphics g = Graphics.FromImage(ob);
            g.Clear(System.Drawing.Color.WhiteSmoke);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(iSource, new Rectangle((dWidth - sW) / 2, (dHeight - sH) / 2, sW, sH), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);
            g.Dispose();
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            qy[0] = flag;
            EncoderParameter eParam = new EncoderParameter(Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayIci = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegIcIinfo = null;
                foreach (ImageCodecInfo i1 in arrayIci)
                {
                    if (i1.FormatDescription.Equals("JPEG"))
                    {
                        jpegIcIinfo = i1;
                        break;
                    }
                }
                if (jpegIcIinfo != null)
                {
                    ob.Save(dFile, jpegIcIinfo, ep);
                    FileInfo i = new FileInfo(dFile);
                    if (i.Length > 1024 * size)
                    {
                        flag -= 10;
                        return CompressImage(fileStream, dFile, flag, size, false);
                    }
                }
                else
                {
                    ob.Save(dFile, tFormat);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                iSource.Dispose();
                ob.Dispose();
            }
        }
    }
}

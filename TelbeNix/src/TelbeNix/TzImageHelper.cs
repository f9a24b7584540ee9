using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace TelbeNix
{

    /// <summary>
    /// Клас для сохранения, чтения, редактирования битовых карт
    /// </summary>
    public class TzImageHelper
    {

        /// <summary>
        /// Все страниц для тифа, если не тиф, то 1.
        /// </summary>
        private int totalPages = 0;

        /// <summary>
        /// Напрваление. True - От первой страницы к последней. Иначе - от последней до первой
        /// </summary>
        bool direction;

        /// <summary>
        /// Стоит ли проверять формат битовой карты. Нужно для работы OCR и некоторых функций.
        /// </summary>
        public bool OCR;

        /// <summary>
        /// Путь к файлу битовой карты
        /// </summary>
        private string filePath;
        /// <summary>
        /// Напрваление. True - От первой страницы к последней. Иначе - от последней до первой
        /// </summary>
        public bool Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
            }
        }
        /// <summary>
        /// Текущая страница для тифа, где первая страница 0.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
        }

        /// <summary>
        /// Всего страниц
        /// </summary>
        public int TotalPages
        {
            get
            {
                return totalPages;
            }

        }

        /// <summary>
        /// Путь к картинке
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                // A new path drops the page state, so the next read recounts pages and starts from
                // the first or last page according to Direction.
                Reset();
            }
        }

        /// <summary>
        /// Текущая страница. -1 если не определено.
        /// </summary>
        private int currentPage = -1;



        /// <summary>
        /// По умолчанию для гарантии
        /// </summary>
        public TzImageHelper()
        {
        }



        /// <summary>
        /// Инициализация хелбера для битовой карты
        /// </summary>
        /// <param name="filePath">Путь к файлу битовой карты</param>
        /// <param name="direction">Если тиф, то направление True - От первой страницы, False - от последней</param>
        public void Init(string filePath, bool direction)
        {
            this.filePath = filePath;
            this.direction = direction;
            // Without this reset, paging would continue from the previous file's page index and
            // page count.
            Reset();
        }

        /// <summary>
        /// Альтернативный сброс
        /// </summary>
        public void Reset()
        {
            totalPages = 0;
            // -1 means no page chosen yet. The next read then picks page 0 when direction is true,
            // or the last page otherwise.
            currentPage = -1;
        }

        /// <summary>
        ///Следующая страница для тифа 
        /// </summary>
        /// <returns>Страница картинка следующей страницы</returns>
        public Bitmap NextBitmap()
        {
            // The direction stays set, so later GetBitmap(-1) calls keep moving forward.
            direction = true;
            return GetBitmap(-1);
        }

        /// <summary>
        /// Предыдущая страница для тифа 
        /// </summary>
        /// <returns>Страница картинка предыдущей страницы</returns>
        public Bitmap PrevBitmap()
        {
            direction = false;
            return GetBitmap(-1);
        }

        /// <summary>
        /// Страница картинка текущей страницы
        /// </summary>
        /// <returns>Страница картинка текущей страницы</returns>
        public Bitmap CurrBitmap()
        {
            // Before any read currentPage is -1, so this behaves like a first read and returns the
            // first or last page.
            return GetBitmap(currentPage);
        }

        /// <summary>
        /// Получить битовую карту. Возможна повторная попытка.
        /// </summary>
        /// <param name="page">страница которая просится</param>
        /// <returns>битовая карта</returns>
        public Bitmap GetBitmap(int page = -1)
        {
            // Retries only on OutOfMemoryException. It makes three attempts and sleeps 100, 200
            // and 300 ms after each, 600 ms in all, then returns null. Each attempt starts from
            // the same page.
            int startPage = currentPage;
            for (int i = 0; i < 3; ++i)
            {
                currentPage = startPage;
                try
                {
                    return GetBitmapCore(page);
                }
                catch (OutOfMemoryException) { }

                System.Threading.Thread.Sleep((i + 1) * 100);
            }
            return null;
        }

        /// <summary>
        /// Получить битовую карту
        /// </summary>
        /// <param name="page">страница которая просится</param>
        /// <returns>битовая карта</returns>
        public Bitmap GetBitmapCore(int page = -1)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    return null;
                }
                bool needSetCurrPage;
                // -1 means one step in the current direction. At either end of the range the page
                // stays put, so non-OCR reads return the same page again, while OCR returns null.
                // Example: a 3-page TIFF read forward gives pages 0, 1, 2 and then, for OCR, null.
                if (page == -1)
                {
                    if (currentPage != -1)
                    {
                        int newPage;
                        if (direction)
                        {
                            newPage = currentPage + 1;
                        }
                        else
                        {
                            newPage = currentPage - 1;
                        }
                        //если корректно то назначим и пойдем дальше
                        if (newPage >= 0 && newPage <= totalPages - 1)
                        {
                            currentPage = newPage;
                        }
                        //иначе если это OCR, то на выход)
                        //OCR проверяют все страницы до null
                        else if (OCR)
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    // An explicit page is not range-checked. An index outside the frames makes
                    // Frames[] throw, which gives null outside OCR mode and propagates in OCR
                    // mode.
                    currentPage = page;
                }

                needSetCurrPage = currentPage == -1;

                // FileShare.Read lets other readers open the file while it is decoded here.
                using (Stream imageStreamSource = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    BitmapDecoder decoder = null;

                    // Only .tif, .tiff, .jpeg, .gif and .png get a WPF decoder. Any other
                    // extension, .jpg and .bmp included, is loaded by System.Drawing as a single
                    // page.
                    if (System.String.Compare(System.IO.Path.GetExtension(filePath), ".tif", StringComparison.OrdinalIgnoreCase) == 0 || System.String.Compare(System.IO.Path.GetExtension(filePath), ".tiff", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        decoder = new TiffBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    }
                    else if (System.String.Compare(System.IO.Path.GetExtension(filePath), ".jpeg", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        decoder = new JpegBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    }
                    else if (System.String.Compare(System.IO.Path.GetExtension(filePath), ".gif", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        decoder = new GifBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    }
                    else if (System.String.Compare(System.IO.Path.GetExtension(filePath), ".png", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        decoder = new PngBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    }

                    totalPages = decoder == null ? 1 : decoder.Frames.Count;
                    if (needSetCurrPage)
                    {
                        // First read only. For example, a 4-page TIFF read backwards starts at
                        // page 3.
                        currentPage = direction ? 0 : totalPages - 1;
                    }

                    if (decoder == null)
                    {
                        MemoryStream fileCopy = new MemoryStream();
                        imageStreamSource.CopyTo(fileCopy);
                        return new System.Drawing.Bitmap(fileCopy);
                    }
                    

                    BitmapSource frame = decoder.Frames[currentPage];


                    // The WPF frame is re-encoded as BMP so that System.Drawing can load it.
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        BmpBitmapEncoder enc = new BmpBitmapEncoder();
                        enc.Frames.Add(BitmapFrame.Create(frame));
                        enc.Save(outStream);

                        System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(new MemoryStream(outStream.ToArray()));
                        // In OCR mode, formats missing from CheckPixelFormat are redrawn as 24-bit
                        // RGB, and the decoded bitmap is disposed after the copy.
                        if (OCR && !CheckPixelFormat(bitMap.PixelFormat))
                        {
                            //Перегонит в 24 битные(с пикселями Format24bppRgb). Чтобы не было дубля с памятью используем него вместо bitMap...
                            using (bitMap)
                            {
                                return Clone(bitMap);
                            }
                        }
                        return bitMap;
                    }

                }
            }
            catch (OutOfMemoryException)
            {
                // Rethrown so GetBitmap can retry. Other errors propagate only in OCR mode and
                // otherwise yield null.
                throw;
            }
            catch (System.Exception)
            {
                if (OCR)
                {
                    throw;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Вырезаить часть битовой карты
        /// </summary>
        /// <param name="image">Битовая карта</param>
        /// <param name="cropArea">прямоугольник, который вырезается</param>
        /// <returns>вырезанная битовая карта</returns>
        public static Image Crop(Image image, Rectangle cropArea)
        {
            // cropArea is in source pixels. The result has cropArea's size and the source's
            // resolution.
            Bitmap bmp = new Bitmap(cropArea.Width, cropArea.Height);
            bmp.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics gfx = Graphics.FromImage(bmp))
            {
                gfx.DrawImage(image, 0, 0, cropArea, GraphicsUnit.Pixel);
            }
            return bmp;
        }

        /// <summary>
        /// Вырезать все белые части на краях битовой карты, оставляя место для одного пикселя
        /// </summary>
        /// <param name="source">Битовая карта</param>
        /// <returns>Вырезанная битовая карта</returns>
        public static Bitmap AutoCrop(Bitmap source)
        {
            // A pixel counts as background only when its red channel is 255, so colours such as
            // pure red or yellow are trimmed as well. Each scan after the first is limited to the
            // bounds already found. A fully white image keeps the full bounds and comes back
            // unchanged.
            int whiteSpace = 0;
            int width = source.Width;
            int height = source.Height;
            int x1 = 0;
            int y1 = 0;
            int x2 = width;
            int y2 = height;
            bool found;

            // строки 
            //сверху вниз
            found = false;
            for (int i = 0; i < height && !found; i++) 
            {
                for (int j = 0; j < width; j++)
                {
                    if (source.GetPixel(j, i).R != 255)
                    {
                        y1 = i;
                        found = true;
                        break;
                    }
                }
            }
            // столбцы 
            //Слева на право
            found = false;
            for (int i = 0; i < width && !found; i++) 
            {
                for (int j = y1; j < height; j++)
                {
                    if (source.GetPixel(i, j).R != 255)
                    {
                        x1 = i;
                        found = true;
                        break;
                    }
                }
            }
            // строки 
            //Снизу вверх
            found = false;
            for (int i = height - 1; i >= y1 && !found; i--) 
            {
                for (int j = x1; j < width; j++)
                {
                    if (source.GetPixel(j, i).R != 255)
                    {
                        y2 = i;
                        found = true;
                        break;
                    }
                }
            }
            // столбцы 
            //справа на лево
            found = false;
            for (int i = width - 1; i >= x1 && !found; i--) 
            {
                for (int j = y1; j <= y2 && j < height; j++)
                {
                    if (source.GetPixel(i, j).R != 255)
                    {
                        x2 = i;
                        found = true;
                        break;
                    }
                }
            }
            // whiteSpace is 0, so these margins change nothing. Each margin is applied only if it
            // stays inside the image.
            if (x1 - whiteSpace >= 0)
            {
                x1 = x1 - whiteSpace;
            }
            if (y1 - whiteSpace >= 0)
            {
                y1 = y1 - whiteSpace;
            }
            if (x2 + whiteSpace <= width)
            {
                x2 = x2 + whiteSpace;
            }
            if (y2 + whiteSpace <= height)
            {
                y2 = y2 + whiteSpace;
            }
            //Если заполнено все, то лучше и не обрезать
            if (x1 == 0 && y1 == 0 && x2 == width && y2 == height)
            {
                // The same object as the argument, so a caller must not dispose both the input and
                // the result as separate images.
                return source;
            }
            //resize
            var dst_width = x2 - x1 + 1;
            var dst_height = y2 - y1 + 1;

            Bitmap cropImage = new Bitmap(dst_width, dst_height);
            cropImage.SetResolution(source.HorizontalResolution, source.VerticalResolution);

            using (var g = Graphics.FromImage(cropImage))
            {
                g.DrawImage(source,
                          new RectangleF(0.0F, 0.0F, dst_width, dst_height),
                          new RectangleF(x1, y1, dst_width, dst_height),
                          GraphicsUnit.Pixel);
            }
            return cropImage;
        }

        /// <summary>
        /// Клонировать изображение в формат Format24bppRgb
        /// </summary>
        /// <param name="source">изображение для копирования</param>
        /// <returns>Клон в новом формате</returns>
        public static Bitmap Clone(Bitmap source)
        {
            //Clone to Format24bppRgb
            Bitmap target = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
            // With equal resolutions, DrawImage at 0,0 copies pixel for pixel instead of scaling.
            // Any alpha is flattened onto the opaque 24-bit target.
            target.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            using (Graphics gr = Graphics.FromImage(target))
            {
                gr.DrawImage(source, 0, 0);
            }
            return target;
        }

        /// <summary>
        /// Конвертирует битовую карту в монохромный формат
        /// </summary>
        /// <param name="img">биотовая карта</param>
        /// <returns>битовая карта в монохромном формате</returns>
        public static Bitmap ConvertMonochrome(Bitmap img)
        {
            if (img.PixelFormat == PixelFormat.Format1bppIndexed)
            {
                // Already monochrome images are returned as the same object, without a copy.
                return img;
            }
            Bitmap original = img;
            //Преобразование в Format32bppPArgb.
            if (img.PixelFormat != PixelFormat.Format32bppPArgb)
            {
                // Redrawn so each pixel is 4 bytes with blue, green and red at offsets 0, 1 and 2.
                // Because the format is premultiplied, fully transparent pixels read as black.
                Bitmap tmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppPArgb);
                tmp.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                Graphics gr = Graphics.FromImage(tmp);
                gr.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                gr.Dispose();
                img = tmp;
            }
            BitmapData bmd_src = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, img.PixelFormat);

            Bitmap img32BPP = new Bitmap(img.Width, img.Height, PixelFormat.Format1bppIndexed);
            img32BPP.SetResolution(img.HorizontalResolution, img.VerticalResolution);
            var bmd_dst = img32BPP.LockBits(
                new Rectangle(0, 0, img32BPP.Width, img32BPP.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format1bppIndexed);

            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    // Example: with a stride of 400, pixel (3, 2) starts at byte 812.
                    int pos_src = y * bmd_src.Stride + x * 4;
                    Color color = Color.FromArgb(
                        System.Runtime.InteropServices.Marshal.ReadByte(bmd_src.Scan0, pos_src + 2),
                        System.Runtime.InteropServices.Marshal.ReadByte(bmd_src.Scan0, pos_src + 1),
                        System.Runtime.InteropServices.Marshal.ReadByte(bmd_src.Scan0, pos_src + 0));

                    // GetBrightness is HSL lightness, (max + min) / 2. Example: (200, 100, 50)
                    // gives 250 / 2 / 255 ≈ 0.49, which stays dark. Only bright pixels are
                    // written, because the new bitmap starts with every bit 0.
                    if (color.GetBrightness() > 0.5f)
                    {
                        SetIndexedPixel(x, y, bmd_dst, true);
                    }
                }
            }

            img32BPP.UnlockBits(bmd_dst);
            img.UnlockBits(bmd_src);
            if (img != original)
            {
                img.Dispose();
            }

            return img32BPP;
        }

        /// <summary>
        /// Проверить, годиться ли битовая карта с данным форматом. Если нет, её надо трансформировать в 24 бита.
        /// </summary>
        /// <param name="pixelFormat">Формат пикселей</param>
        /// <returns></returns>
        private bool CheckPixelFormat(PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                // Formats accepted for OCR as they are. Other 32-bit variants such as 32bppPArgb
                // and 32bppRgb are not in this list.
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format32bppArgb:

                    //Ожидаемые формат для OCR
                    return true;
                default:
                    //default не не ожидаемый формат
                    return false;
            }
        }

        private static void SetIndexedPixel(int x, int y, BitmapData bmd, bool pixel)
        {
            // 1 bpp packs 8 pixels per byte, leftmost in the highest bit. Example: x = 10 is byte
            // 1 of the row, mask 0x80 >> 2 = 0x20.
            int index = y * bmd.Stride + (x >> 3);
            byte p = System.Runtime.InteropServices.Marshal.ReadByte(bmd.Scan0, index);
            byte mask = (byte)(0x80 >> (x & 0x7));
            if (pixel)
                p |= mask;
            else
                p &= (byte)(mask ^ 0xFF);

            System.Runtime.InteropServices.Marshal.WriteByte(bmd.Scan0, index, p);
        }
    }
}

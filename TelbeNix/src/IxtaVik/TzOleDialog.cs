using System;
using System.Drawing;
using System.IO;

namespace IxtaVik
{
	/// <summary>Pictures of documents placed in reports.</summary>
	public static class TzOleDialog
	{
		/// <summary>
		/// The document as a picture of the given size: a picture file scaled to it; another
		/// document as a white page with its file name.
		/// </summary>
		public static Bitmap GetOleBitmapFromFile(int width, int height, string fileName)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
				Image picture = null;
				try
				{
					picture = Image.FromFile(fileName);
				}
				catch (Exception)
				{
				}
				if (picture != null)
				{
					using (picture)
						g.DrawImage(picture, 0, 0, bitmap.Width, bitmap.Height);
				}
				else
				{
					using (Font font = new Font(FontFamily.GenericSansSerif, 10f))
						g.DrawString(Path.GetFileName(fileName), font, Brushes.Black, new RectangleF(0, 0, bitmap.Width, bitmap.Height));
				}
			}
			return bitmap;
		}
	}
}

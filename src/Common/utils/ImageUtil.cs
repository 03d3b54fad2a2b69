/*
 * Downloads an image from a URL into memory and rescales images to a fixed size, returning null
 * instead of throwing.
 */
using System.Drawing;
using System.Net;

namespace Common.utils
{
    public static class ImageUtil
    {
        /// <summary>
        /// 下载网络图片，地址为空或下载失败返回null
        /// </summary>
        public static Image GetImage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Any download or decode failure falls to the catch and yields null; the
                    // memory stream is left open because Image.FromStream needs it for the image's
                    // lifetime.
                    return Image.FromStream(new MemoryStream(client.DownloadData(url)));
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 按宽高缩放图片
        /// </summary>
        public static Image getImageByWidthHeight(Image image, int width, int height)
        {
            // Width and height are set independently, so the aspect ratio is not kept.
            return image == null ? null : new Bitmap(image, width, height);
        }
    }
}

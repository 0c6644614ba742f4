using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WindowsFormsApplication2
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            LoadOpenCv();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string path, int flags);

        /// <summary>
        /// Mono loads every P/Invoke library RTLD_GLOBAL. Once Windows Forms has loaded libgdiplus,
        /// and with it the system's libtiff, libjpeg and libpng, OpenCV's bundled codecs would bind
        /// to those, and Cv2.ImWrite of a .tif then corrupts the heap. Loading the library once with
        /// RTLD_NOW | RTLD_DEEPBIND, before the first OpenCV call, makes it bind to its own codecs.
        /// libgdiplus is loaded first, so that the system's codecs are not bound into OpenCV's scope.
        /// Windows needs none of this.
        /// </summary>
        internal static void LoadOpenCv()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return;
            }
            new System.Drawing.Bitmap(1, 1).Dispose();
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            dlopen(Path.Combine(dir, "libOpenCvSharpExtern.so"), 0x002 | 0x008);
        }
    }
}

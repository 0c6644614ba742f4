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
        /// Windows Forms is started first: its first control loads libgdiplus and GTK 2, which must
        /// not be bound into the scope of OpenCV's own codecs and GTK 3.
        /// Windows needs none of this.
        /// </summary>
        internal static void LoadOpenCv()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return;
            }
            new Control().Dispose();
            dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libOpenCvSharpExtern.so"), 0x002 | 0x008);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpenCvSharp;
using Xunit;

// The settings, the working folder and the message boxes are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsFormsApplication2.Tests
{
    /// <summary>
    /// Loads OpenCV as the program does, makes the test images and closes the message boxes.
    /// </summary>
    public abstract class ImageTestBase : IDisposable
    {
        internal readonly ImageDiffer differ = new ImageDiffer();
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected ImageTestBase()
        {
            Program.LoadOpenCv();
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(differ.culcdir);
        }

        public void Dispose()
        {
            differ.Dispose();
            Directory.Delete(dir, true);
        }

        internal string Save(string name, Mat image)
        {
            string path = Path.Combine(dir, name);
            Cv2.ImWrite(path, image);
            return path;
        }

        /// <summary>
        /// A white image with the same grey noise in area each call, moved by (dx, dy).
        /// </summary>
        internal static Mat Textured(int width, int height, Rect area, int dx, int dy)
        {
            Mat image = new Mat(height, width, MatType.CV_8UC3, Scalar.White);
            using (Mat noise = new Mat(area.Height, area.Width, MatType.CV_8UC1))
            using (Mat bgr = new Mat())
            {
                new RNG(7).Fill(noise, DistributionType.Uniform, new Scalar(0), new Scalar(200));
                Cv2.CvtColor(noise, bgr, ColorConversionCodes.GRAY2BGR);
                bgr.CopyTo(new Mat(image, new Rect(area.X + dx, area.Y + dy, area.Width, area.Height)));
            }
            return image;
        }

        /// <summary>
        /// Runs action, closes the message boxes it shows and returns the last one's caption.
        /// </summary>
        internal static string Caption(Action action)
        {
            string caption = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                    {
                        caption = form.Text;
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return caption;
        }
    }
}

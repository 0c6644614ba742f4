/*
 * Drives Form1 end to end. B carries the same noise block as A, moved by (6, 4), plus a black 15
 * by 15 square, so after compare with first-find correction only that square may be marked. The
 * result must be the 194 by 156 overlap (200 − 6, 160 − 4) with exactly 225 marked pixels, which
 * means the shifted noise has to cancel out completely.
 */
using OpenCvSharp;
using WindowsFormsApplication2.Properties;
using Xunit;

namespace WindowsFormsApplication2.Tests
{
    public class Form1Tests : ImageTestBase
    {
        [Fact]
        public void Compare_CorrectsTheShiftAndMarksOnlyTheChange()
        {
            Rect area = new Rect(10, 10, 140, 110);
            Mat b = Textured(200, 160, area, 6, 4);
            b[new Rect(170, 130, 15, 15)].SetTo(Scalar.Black);
            Settings.Default.filenameA = Save("a.png", Textured(200, 160, area, 0, 0));
            Settings.Default.filenameB = Save("b.png", b);
            using (Form1 form = new Form1())
            {
                form.Show();
                form.comboRevision.SelectedIndex = 1;
                form.comboType.SelectedIndex = 0;
                // Caption closes the box that the correction step shows, so the modal PerformClick
                // returns.
                Caption(form.buttonCompare.PerformClick);
            }

            // Marks are the pixels whose channels differ; the rest is grey.
            Mat result = Settings.Default.result_image;
            int marked = 0;
            for (int y = 0; y < result.Rows; y++)
            {
                for (int x = 0; x < result.Cols; x++)
                {
                    Vec3b c = result.At<Vec3b>(y, x);
                    marked += c.Item0 != c.Item1 || c.Item1 != c.Item2 ? 1 : 0;
                }
            }
            Assert.Equal(new Size(194, 156), result.Size());
            Assert.Equal(new Vec3b(0, 0, 255), result.At<Vec3b>(133, 171));
            Assert.Equal(15 * 15, marked);
        }
    }
}

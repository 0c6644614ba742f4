/*
 * Tests ImageDiffer on small generated images. Each test writes its inputs to a temporary folder
 * through Save, calls one method, and checks exact pixels, sizes, returned paths or the caption of
 * the message box the call shows. Failures are seen only as an "エラー" caption. image_rate is set
 * explicitly before calls whose result depends on it.
 */
using System.IO;
using OpenCvSharp;
using WindowsFormsApplication2.Properties;
using Xunit;

namespace WindowsFormsApplication2.Tests
{
    public class ImageDifferTests : ImageTestBase
    {
        static readonly Vec3b Color1 = new Vec3b(0, 0, 255);
        static readonly Vec3b Color2 = new Vec3b(0, 255, 0);
        static readonly Vec3b White = new Vec3b(255, 255, 255);
        static readonly Rect Area = new Rect(10, 10, 140, 110);

        /// <summary>
        /// A and B share a grey block in the bottom-right corner; A alone is black at (5, 5) and B
        /// alone at (25, 5).
        /// </summary>
        Mat differ_result(byte type, int split)
        {
            // 61 by 47 does not divide by 3, so the split test gets tiles with remainders.
            Mat a = new Mat(47, 61, MatType.CV_8UC3, Scalar.White);
            a[new Rect(40, 30, 21, 17)].SetTo(new Scalar(100, 100, 100));
            Mat b = a.Clone();
            a[new Rect(5, 5, 10, 10)].SetTo(Scalar.Black);
            b[new Rect(25, 5, 10, 10)].SetTo(Scalar.Black);
            // At 50 the expected values match moving each unmarked channel halfway to 255, rounded
            // down: grey 100 becomes 177 and black becomes 127.
            differ.image_rate = 50;
            Settings.Default.result_image = null;
            differ.differ_image(Save("a.png", a), Save("b.png", b), split, type);
            return Settings.Default.result_image;
        }

        [Fact]
        public void Differ_MarksEachSideAndLightensTheRest()
        {
            Mat result = differ_result(0, 1);
            // A's black square is marked Color2 and B's is marked Color1; plain white stays white.
            Assert.Equal(Color2, result.At<Vec3b>(10, 10));
            Assert.Equal(Color1, result.At<Vec3b>(10, 30));
            Assert.Equal(new Vec3b(177, 177, 177), result.At<Vec3b>(35, 45));
            Assert.Equal(White, result.At<Vec3b>(40, 2));
        }

        [Fact]
        public void Differ_TypeKeepsOneSidesMarks()
        {
            Mat onlyB = differ_result(1, 1);
            Assert.Equal(Color2, onlyB.At<Vec3b>(10, 10));
            Assert.Equal(White, onlyB.At<Vec3b>(10, 30));
            Mat onlyA = differ_result(2, 1);
            // With type 2, A's square loses its mark and shows as lightened black, 127.
            Assert.Equal(new Vec3b(127, 127, 127), onlyA.At<Vec3b>(10, 10));
            Assert.Equal(Color1, onlyA.At<Vec3b>(10, 30));
        }

        [Fact]
        public void Differ_TilesWithARemainderGiveTheWholeImage()
        {
            // Three tiles with remainders must reproduce the single-tile result exactly, an L1
            // distance of 0.
            Assert.Equal(0, Cv2.Norm(differ_result(0, 1), differ_result(0, 3), NormTypes.L1));
            Assert.Equal("エラー", Caption(() => differ_result(0, 0)));
        }

        /// <summary>
        /// Every mode must recover the shift, including a negative one, and crop both corrected
        /// files to the overlap with identical pixels, for example 193 by 155 for (7, 5).
        /// </summary>
        [Theory]
        [InlineData(0, 7, 5)]
        [InlineData(1, 7, 5)]
        [InlineData(2, 7, 5)]
        [InlineData(1, -6, -4)]
        public void Revision_FindsTheShiftAndWritesEqualCorrectedFiles(int mode, int dx, int dy)
        {
            string a = Save("a.png", Textured(200, 160, Area, 0, 0));
            string b = Save("b.png", Textured(200, 160, Area, dx, dy));
            int[] shift = null;
            Assert.Equal("完了", Caption(() => shift = differ.location_revision(a, b, (ImageDiffer.Location_Revision)mode, 10)));
            Assert.Equal(new[] { dx, dy }, shift);
            Mat correctedA = new Mat(differ.culcdir + Settings.Default.culcpathA);
            Mat correctedB = new Mat(differ.culcdir + Settings.Default.culcpathB);
            Assert.Equal(new Size(200 - System.Math.Abs(dx), 160 - System.Math.Abs(dy)), correctedA.Size());
            Assert.Equal(0, Cv2.Norm(correctedA, correctedB, NormTypes.L1));
        }

        [Fact]
        public void Revision_ScaledShiftAndItsFailures()
        {
            string a = Save("a.png", Textured(200, 160, Area, 0, 0));
            string b = Save("b.png", Textured(200, 160, Area, 8, 6));
            differ.image_rate = 50;
            // With image_rate 50 the shift is still expected at full resolution, (8, 6).
            Caption(() => Assert.Equal(new[] { 8, 6 }, differ.location_revision(a, b, ImageDiffer.Location_Revision.FirstFind, 10)));
            differ.image_rate = 100;
            // Identical inputs give a zero shift and still report "完了".
            Assert.Equal("完了", Caption(() => Assert.Equal(new[] { 0, 0 }, differ.location_revision(a, a, ImageDiffer.Location_Revision.FirstFind, 10))));
            Assert.Equal("エラー", Caption(() => differ.location_revision(a, b, ImageDiffer.Location_Revision.RandumMaskTemplate, 0)));
        }

        [Fact]
        public void Logo_DarkPixelsGoGreyInTheTopLeftBox()
        {
            Mat logo = new Mat(10, 50, MatType.CV_8UC3, new Scalar(60, 60, 60));
            logo[new Rect(20, 0, 10, 10)].SetTo(Scalar.White);
            string path = Save("logo.png", logo);
            Vec3b colour = new Vec3b(200, 150, 100);
            Mat result = differ.image_logo_insert(new Mat(100, 200, MatType.CV_8UC3, new Scalar(200, 150, 100)), path, 50);
            // At 50% of a 200-wide image the 50 by 10 logo becomes 100 by 20 in the top-left
            // corner. Its white block then covers columns 40 to 59, so (10, 50) keeps the
            // background while (19, 99) takes the logo grey; (20, 0) and (0, 100) lie just
            // outside.
            Assert.Equal(new Vec3b(60, 60, 60), result.At<Vec3b>(19, 99));
            Assert.Equal(colour, result.At<Vec3b>(20, 0));
            Assert.Equal(colour, result.At<Vec3b>(0, 100));
            Assert.Equal(colour, result.At<Vec3b>(10, 50));
            // A missing logo file gives null instead of an image.
            Assert.Null(differ.image_logo_insert(result, path + ".missing.png", 50));
        }

        [Fact]
        public void WorkingCopies_HaveTheAskedSizeAndPrefix()
        {
            string path = Save("pic.png", new Mat(40, 60, MatType.CV_8UC3, Scalar.White));
            // image_size returns {width, height}.
            Assert.Equal(new[] { 60, 40 }, differ.image_size(path));
            // The thumbnail overload with image_no 1 names its copy "th_a" plus the file name in
            // culcdir; the percent overload with 2 uses "b" plus the name, here 50% giving 30 by
            // 20.
            string thumb = differ.image_resize(path, 30, 25, 1);
            Assert.Equal(differ.culcdir + "\\th_apic.png", thumb);
            Assert.Equal(new[] { 30, 25 }, differ.image_size(thumb));
            string half = differ.image_resize(path, 50, 2);
            Assert.Equal(differ.culcdir + "\\bpic.png", half);
            Assert.Equal(new[] { 30, 20 }, differ.image_size(half));
        }

        /// <summary>
        /// Limits are inclusive: 4000 is the last width at 100%, 7000 the last at 50% and 10000 the
        /// last at 40%.
        /// </summary>
        [Theory]
        [InlineData(4000, 100)]
        [InlineData(4001, 50)]
        [InlineData(7000, 50)]
        [InlineData(7001, 40)]
        [InlineData(10000, 40)]
        [InlineData(10001, 20)]
        public void ImageRate_ByWidthLimits(int width, int rate)
        {
            Assert.Equal(rate, differ.culc_image_rate(Save("wide.png", new Mat(1, width, MatType.CV_8UC3, Scalar.White))));
        }

        [Fact]
        public void JudgeImage_ByExtension()
        {
            // Extension matching ignores case; a name with no extension or an unlisted one is
            // rejected.
            Assert.True(differ.judge_image("photo.PnG"));
            Assert.False(differ.judge_image("photo"));
            Assert.False(differ.judge_image("photo.svg"));
        }

        [Fact]
        public void FeatureMatching_WritesBothImagesSideBySide()
        {
            string written = differ.culcdir + "\\result_Sift_image.tif";
            // Deleted first so that a file from an earlier run can't pass the check. 380 is the
            // two widths side by side, 200 + 180.
            File.Delete(written);
            differ.FeatureMatching(Save("a.png", Textured(200, 160, Area, 0, 0)), Save("b.png", Textured(180, 160, Area, 7, 5)));
            Assert.Equal(380, new Mat(written).Width);
        }
    }
}

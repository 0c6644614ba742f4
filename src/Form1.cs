/*
 * Builds a Windows Forms screen around one ImageDiffer and passes data between steps through
 * Settings.Default rather than fields. Selecting images stores their paths there, and compare
 * reads them back. differ_image leaves its picture in result_image, which show_result, insert_logo
 * and save_result all read. Working files go to differ.culcdir, which the constructor creates
 * before any handler can write there. Images must be chosen before compare or feature matching,
 * and compare must run before a logo is inserted or the result saved.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OpenCvSharp;
using WindowsFormsApplication2.Properties;

namespace WindowsFormsApplication2
{
    /// <summary>
    /// メイン画面。画像A・Bの選択、ズレ補正、差分、ロゴ挿入、保存、特徴点マッチングを行う
    /// </summary>
    class Form1 : Form
    {
        /// <summary>
        /// One instance is shared by every handler, so the image_rate that compare sets carries
        /// into later calls; it is released in Dispose.
        /// </summary>
        ImageDiffer differ = new ImageDiffer();

        PictureBox pictureBoxA = new PictureBox();
        PictureBox pictureBoxB = new PictureBox();
        PictureBox pictureBoxResult = new PictureBox();
        Label labelSizeA = new Label();
        Label labelSizeB = new Label();
        /// <summary>
        /// Internal so Form1Tests can pick a correction mode and diff type and click compare
        /// itself.
        /// </summary>
        internal ComboBox comboRevision = new ComboBox();
        NumericUpDown numericCount = new NumericUpDown();
        internal ComboBox comboType = new ComboBox();
        NumericUpDown numericSplit = new NumericUpDown();
        NumericUpDown numericLogoSize = new NumericUpDown();
        internal Button buttonCompare;

        public Form1()
        {
            Text = "画像差分";
            ClientSize = new System.Drawing.Size(930, 460);

            //設定の色を差分処理に反映する
            differ.color1_R = Settings.Default.color1_R;
            differ.color1_G = Settings.Default.color1_G;
            differ.color1_B = Settings.Default.color1_B;
            differ.color2_R = Settings.Default.color2_R;
            differ.color2_G = Settings.Default.color2_G;
            differ.color2_B = Settings.Default.color2_B;
            // CreateDirectory does nothing if the folder already exists, so opening the form again
            // is harmless.
            Directory.CreateDirectory(differ.culcdir);

            // The last argument picks the setting that receives the path, 1 for A and anything
            // else for B, and is passed on to image_resize for the thumbnail.
            add_button("画像Aを選択", 10, 10, (s, e) => select_image(pictureBoxA, labelSizeA, 1));
            add_button("画像Bを選択", 260, 10, (s, e) => select_image(pictureBoxB, labelSizeB, 2));
            add(labelSizeA, 130, 15, 120, 20);
            add(labelSizeB, 380, 15, 120, 20);
            add(pictureBoxA, 10, 45, 240, 180);
            add(pictureBoxB, 260, 45, 240, 180);
            add(pictureBoxResult, 520, 10, 400, 440);
            foreach (PictureBox box in new[] { pictureBoxA, pictureBoxB, pictureBoxResult })
            {
                box.BorderStyle = BorderStyle.FixedSingle;
                box.SizeMode = PictureBoxSizeMode.Zoom;
            }

            add(new Label { Text = "ズレ補正" }, 10, 243, 70, 20);
            // Item order matters: compare subtracts one from the index and casts it to
            // Location_Revision, so item 1 is enum value 0 and "なし" at index 0 skips correction.
            comboRevision.Items.AddRange(new object[] { "なし", "最初にみつけたマッチング箇所で補正", "ランダムな座標の矩形で補正", "4分割した領域の矩形で補正" });
            add(comboRevision, 80, 240, 280, 20);
            add(new Label { Text = "回数" }, 370, 243, 50, 20);
            add(numericCount, 420, 240, 80, 20);
            // Passed as the count to location_revision; the tests expect a count of 0 with the
            // random mode to end in an error box.
            numericCount.Maximum = 10000;
            numericCount.Value = 10;

            add(new Label { Text = "差分" }, 10, 278, 70, 20);
            // The index is cast straight to the diff type byte: 0 marks both sides, while 1 and 2
            // keep one side's marks.
            comboType.Items.AddRange(new object[] { "両方", "Bのみ", "Aのみ" });
            add(comboType, 80, 275, 280, 20);
            add(new Label { Text = "分割数" }, 370, 278, 50, 20);
            add(numericSplit, 420, 275, 80, 20);
            // Minimum stays at the NumericUpDown default of 0, so 0 can be chosen and differ_image
            // answers it with an error box; 1 diffs the image as a single tile.
            numericSplit.Value = 1;
            // DropDownList blocks typed text, so after the next line SelectedIndex always names a
            // listed item.
            comboRevision.DropDownStyle = comboType.DropDownStyle = ComboBoxStyle.DropDownList;
            comboRevision.SelectedIndex = comboType.SelectedIndex = 0;

            buttonCompare = add_button("比較", 10, 315, (s, e) => compare());
            add_button("特徴点マッチング", 140, 315, (s, e) => feature_matching());
            add(new Label { Text = "ロゴサイズ(%)" }, 10, 363, 100, 20);
            add(numericLogoSize, 110, 360, 60, 20);
            numericLogoSize.Value = 10;
            add_button("ロゴ挿入", 180, 357, (s, e) => insert_logo());
            add_button("保存", 10, 400, (s, e) => save_result());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                differ.Dispose();
            }
            base.Dispose(disposing);
        }

        void add(Control control, int x, int y, int width, int height)
        {
            control.SetBounds(x, y, width, height);
            Controls.Add(control);
        }

        Button add_button(string text, int x, int y, EventHandler click)
        {
            Button button = new Button { Text = text };
            button.Click += click;
            add(button, x, y, 120, 30);
            return button;
        }

        /// <summary>
        /// 画像ファイルを選んで設定に格納し、サムネイルとサイズを表示する
        /// </summary>
        void select_image(PictureBox box, Label label, byte image_no)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = Settings.Default.loadpath;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string path = dialog.FileName;
                // Stored before the format check, so a rejected file still sends the next dialog
                // to its folder.
                Settings.Default.loadpath = Path.GetDirectoryName(path);
                if (!differ.judge_image(path))
                {
                    MessageBox.Show("対応していない画像ファイルです", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                if (image_no == 1)
                {
                    Settings.Default.filenameA = path;
                }
                else
                {
                    Settings.Default.filenameB = path;
                }
                // The thumbnail is a working copy resized to the box and read back as bytes; the
                // size label is read from the original file as {width, height}.
                box.Image = to_image(File.ReadAllBytes(differ.image_resize(path, box.Width, box.Height, image_no)));
                int[] size = differ.image_size(path);
                label.Text = size[0] + " x " + size[1];
            }
        }

        /// <summary>
        /// ズレ補正(選択時)と縮小のあと、差分箇所をマークした画像を表示する
        /// </summary>
        void compare()
        {
            string pathA = Settings.Default.filenameA;
            string pathB = Settings.Default.filenameB;

            //処理用の縮小率
            differ.image_rate = differ.culc_image_rate(pathA);
            if (comboRevision.SelectedIndex > 0)
            {
                // Runs on the full-size files, before any downscaling; per the tests the corrected
                // files are cropped to the overlap of A and B.
                int[] difference = differ.location_revision(pathA, pathB,
                    (ImageDiffer.Location_Revision)(comboRevision.SelectedIndex - 1), (int)numericCount.Value);
                //ズレがなければ補正ファイルは書かれないので選択した画像のまま
                if (difference[0] != 0 || difference[1] != 0)
                {
                    pathA = differ.culcdir + Settings.Default.culcpathA;
                    pathB = differ.culcdir + Settings.Default.culcpathB;
                }
            }
            // At 100 the selected or corrected files are used as they are; below it each path is
            // replaced by a reduced working copy.
            if (differ.image_rate < 100)
            {
                pathA = differ.image_resize(pathA, differ.image_rate, 1);
                pathB = differ.image_resize(pathB, differ.image_rate, 2);
            }

            //差分表示利得
            differ.image_rate = Settings.Default.image_rate;
            // Cleared so that if differ_image stores no new picture, show_result blanks the box
            // instead of showing the previous result.
            Settings.Default.result_image = null;
            differ.differ_image(pathA, pathB, (int)numericSplit.Value, (byte)comboType.SelectedIndex);
            show_result();
        }

        void insert_logo()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // The returned Mat is not kept; the box is redrawn from
                // Settings.Default.result_image.
                differ.image_logo_insert(Settings.Default.result_image, dialog.FileName, (int)numericLogoSize.Value);
                show_result();
            }
        }

        void save_result()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.InitialDirectory = Settings.Default.savepath;
                dialog.Filter = "PNG|*.png|TIFF|*.tif|JPEG|*.jpg|BMP|*.bmp";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // ImWrite picks the format from the chosen file's extension, not from the filter
                // index.
                Cv2.ImWrite(dialog.FileName, Settings.Default.result_image);
                Settings.Default.result_path = dialog.FileName;
                Settings.Default.savepath = Path.GetDirectoryName(dialog.FileName);
            }
        }

        void feature_matching()
        {
            // Uses the selected originals, not the corrected or reduced copies from compare, and
            // writes a fixed file in culcdir that the next line reads back.
            differ.FeatureMatching(Settings.Default.filenameA, Settings.Default.filenameB);
            pictureBoxResult.Image = to_image(File.ReadAllBytes(differ.culcdir + "\\result_Sift_image.tif"));
        }

        void show_result()
        {
            Mat result = Settings.Default.result_image;
            // Encoded to PNG in memory because PictureBox needs a GDI+ Image, not a Mat.
            pictureBoxResult.Image = result == null ? null : to_image(result.ToBytes(".png"));
        }

        static Image to_image(byte[] data)
        {
            // The stream is left open because GDI+ needs it for the whole life of an image loaded
            // from a stream.
            return Image.FromStream(new MemoryStream(data));
        }
    }
}

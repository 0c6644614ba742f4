/*
 * Aligns two images and marks where they differ using OpenCV. It can also resize images, stamp a
 * logo, report image sizes and draw SIFT matches. location_revision shrinks both images to
 * image_rate percent and estimates a (dx, dy) offset with one of three strategies. It then scales
 * that offset back to full size and writes aligned crops to culcpathA and culcpathB. differ_image
 * cuts two images into tiles and builds saturated difference images per tile; mark_differ first
 * lightens each tile through image_normalization, then paints the two configured colours, and the
 * finished image goes to Settings.Default.result_image. image_rate, culcdir and the two paths are
 * shared state used by several methods, and the random strategies overwrite x_sta and y_sta on
 * every draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using OpenCvSharp;
using WindowsFormsApplication2.Properties;


namespace WindowsFormsApplication2
{
    class ImageDiffer : IDisposable
    {
        /// <summary>
        /// 対象画像Aのカラー色
        /// </summary>
        public byte color1_R = 255;
        public byte color1_G = 0;
        public byte color1_B = 0;
        /// <summary>
        /// 対象画像Bのカラー色
        /// </summary>
        public byte color2_R = 0;
        public byte color2_G = 255;
        public byte color2_B = 0;

        /// <summary>
        /// ズレ補正に使用する矩形範囲が始まる基準ピクセル(X軸)
        /// </summary>
        int x_sta = 20;
        /// <summary>
        /// ズレ補正に使用する矩形範囲が始まる基準ピクセル(Y軸)
        /// </summary>
        int y_sta = 20;
        /// <summary>
        /// ズレ補正に使用する矩形範囲の比率(X軸)
        /// </summary>
        int x_mask = 8;
        /// <summary>
        /// ズレ補正に使用する矩形範囲の比率(Y軸)
        /// </summary>
        int y_mask = 8;

        /// <summary>
        /// 処理後の画像を出力するディレクトリ
        /// </summary>
        public string culcdir = "culc";
        /// <summary>
        /// 補正後の画像ファイルを一時的に格納するパス名
        /// </summary>
        string culcpathA = "culc" + @"\_culcfileA.tif";
        /// <summary>
        /// The constructor always replaces both paths and culcdir with absolute paths under the
        /// documents folder, so these relative initial values are never the ones used.
        /// </summary>
        string culcpathB = "culc" + @"\_culcfileB.tif";

        /// <summary>
        /// 画像差分の際の差分表示利得
        /// </summary>
        public int image_rate = 100;

        /// <summary>
        /// 補正処理モード
        /// 最初にみつけたマッチング箇所で補正する:0、ランダムな座標から矩形を作成して補正する:1、
        /// 画像を4分割して4つの領域に矩形を作成して補正する:2
        /// </summary>
        [Flags]
        public enum Location_Revision
        {
            /// <summary>
            /// location_revision compares with ==, so only these exact values select a strategy;
            /// any combined or other value runs none of them, leaves the offset at zero and ends in
            /// the no-offset message.
            /// </summary>
            FirstFind = 0x00,
            RandumMaskTemplate = 0x01,
            QuaterAreaRandumMaskTempalte = 0x02
        };

        /// <summary>
        /// 画像処理オプション用
        /// resizeアルゴリズムの選択 CV_INTER_NN or CV_INTER_LINEAR or CV_INTER_CUBIC or CV_INTER_AREA
        /// </summary>
        private byte resize_alg = 3;

        /// <summary>
        /// 作業用ディレクトリをマイドキュメント配下に設定する
        /// </summary>
        public ImageDiffer()
        {
            // Only builds path strings; culcdir and both temporary files all point into the same
            // culc folder below the user's documents folder.
            string basedir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\GaldeTix\\DiffMetricaPro\\";
            culcdir = basedir + "culc";
            culcpathA = basedir + "culc\\_culcfileA.tif";
            culcpathB = basedir + "culc\\_culcfileB.tif";
        }

        /// <summary>
        /// 自分自身を破棄する
        /// </summary>
        public void Dispose()
        {
            // Dispose(bool) has an empty body, so disposing releases nothing; the methods release
            // their own Mats where they do so.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        //自分自身を破棄する
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// 画像ファイル名から差分箇所をマークした画像を作成して設定の result_image に格納する。返り値はなし
        /// </summary>
        /// <param name="pathA"></param>
        /// <param name="pathB"></param>
        /// <param name="sp"></param>
        /// <param name="type"></param>
        public void differ_image(string pathA, string pathB, int sp, byte type)
        {
            // The images are loaded outside the try, so anything thrown while loading reaches the
            // caller instead of the message box below.
            Mat a = new Mat(pathA, ImreadModes.Color);
            Mat b = new Mat(pathB, ImreadModes.Color);

            try
            {
                #region 画像を指定の分割数に分割して直列に処理する部分
                // Each image is cut into sp × sp tiles of wmag × hmag pixels, and the remainders
                // wmod and hmod go to the last column and last row. For a 1003 × 802 image with sp
                // 4: wmag 250, wmod 3, hmag 200, hmod 2, so last-column tiles are 253 wide and
                // last-row tiles 202 high. sp 0 throws DivideByZeroException here, which the catch
                // reports.
                int wmag = a.Width / sp;
                int wmod = a.Width - wmag * sp;
                int hmag = a.Height / sp;
                int hmod = a.Height - hmag * sp;

                int sp_w = wmag;
                int sp_h = hmag;

                // k walks tile rows and kk tile columns; every rectangle starts at (wmag·kk,
                // hmag·k), and only the size grows at the right and bottom edges.
                for (int k = 0; k < sp; k++)
                {
                    for (int kk = 0; kk < sp; kk++)
                    {
                        sp_w = wmag;
                        sp_h = hmag;
                        //切り出し座標を計算
                        if (k == sp - 1 && kk == sp - 1)
                        {
                            sp_h = hmag + hmod;
                            sp_w = wmag + wmod;
                        }
                        else if (k == sp - 1)
                        {
                            sp_h = hmag + hmod;
                        }
                        else if (kk == sp - 1)
                        {
                            sp_w = wmag + wmod;
                        }
                        else
                        {
                            sp_w = wmag;
                            sp_h = hmag;
                        }

                        // The same rectangle is applied to b, so b must be at least as large as a
                        // for every tile to exist.
                        Rect rect = new Rect(wmag * kk, hmag * k, sp_w, sp_h);

                        Mat matA = new Mat(a, rect);
                        Mat matB = new Mat(b, rect);

                        // Subtraction of 8-bit Mats saturates at 0, so A − B is nonzero only where
                        // A is brighter and B − A only where B is brighter. type 1 passes an
                        // all-zero first difference, so only B − A pixels get colour 2. type 2
                        // passes an all-zero second difference, so only A − B pixels get colour 1.
                        // Any other value marks both.
                        if (type == 1)
                        {
                            matA = mark_differ(matA, (matA - matA), (matB - matA));
                        }
                        else if (type == 2)
                        {
                            matA = mark_differ(matA, (matA - matB), (matB - matB));
                        }
                        else
                        {
                            matA = mark_differ(matA, (matA - matB), (matB - matA));
                        }

                        // Writes the marked tile back into a at the same place, so a becomes the
                        // full marked image while b only supplies differences.
                        a[rect] = matA;

                    }
                }

                // a is handed to the settings object and not released here, so it survives as the
                // result; an exception skips this point, leaving b unreleased by this method.
                Settings.Default.result_image = a;
                b.Release();
                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show("予期せぬエラーが発生したため処理を中断します。\n エラー詳細：" + ex.Message,
                    "エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button2);
            }


        }

        /// <summary>
        /// Mat型の対象画像(BGRのMat型)に resultA resultB の差分をマークするメソッド
        /// </summary>
        /// <param name="imgB"></param>
        /// <param name="resultA"></param>
        /// <param name="resultB"></param>
        private Mat mark_differ(Mat imgB, Mat resultA, Mat resultB)
        {
            // imgB is the tile from image A; it is lightened first so that unmarked content turns
            // pale next to the coloured marks.
            imgB = image_normalization(imgB);
            Mat<Vec3b> bgraB = new Mat<Vec3b>(imgB);
            MatIndexer<Vec3b> indexerB = bgraB.GetIndexer();


            Mat<Vec3b> bgraA = new Mat<Vec3b>(resultA);
            MatIndexer<Vec3b> indexerA = bgraA.GetIndexer();

            Mat<Vec3b> bgraC = new Mat<Vec3b>(resultB);
            MatIndexer<Vec3b> indexerC = bgraC.GetIndexer();

            for (int y = 0; y < imgB.Height; y++)
            {
                for (int x = 0; x < imgB.Width; x++)
                {
                    // Only Item0, the blue channel of each difference, decides the mark, so a
                    // change confined to green or red is not marked. A nonzero A − B pixel gets
                    // colour 1, otherwise a nonzero B − A pixel gets colour 2, and the colours are
                    // stored in B, G, R order.
                    Vec3b colorB = indexerB[y, x];
                    Vec3b colorA = indexerA[y, x];
                    Vec3b colorC = indexerC[y, x];

                    //bgrAの各ピクセル値か0ならfalse
                    if (colorA.Item0 > 0)
                    {
                        colorB.Item0 = color1_B;
                        colorB.Item1 = color1_G;
                        colorB.Item2 = color1_R;
                        indexerB[y, x] = colorB;
                    }
                    else if (colorC.Item0 > 0)
                    {
                        colorB.Item0 = color2_B;
                        colorB.Item1 = color2_G;
                        colorB.Item2 = color2_R;
                        indexerB[y, x] = colorB;
                    }
                    else
                    {
                        // Unmarked pixels turn grey by copying the lightened blue value into green
                        // and red: (100, 90, 40) at image_rate 50 becomes (177, 177, 177).
                        colorB.Item1 = colorB.Item0;
                        colorB.Item2 = colorB.Item0;
                        indexerB[y, x] = colorB;
                    }
                }
            }

            // Both difference Mats are released here; the tile itself is returned for differ_image
            // to copy back.
            resultA.Release();
            resultB.Release();
            return imgB;
        }

        /// <summary>
        /// 各画素の値を image_rate に応じて白色(255)側へ引き上げる
        /// 白色(255)の画素は255のままとする
        /// </summary>
        /// <param name="input"></param>
        private Mat image_normalization(Mat input)
        {
            try
            {
                Mat<Vec3b> bgra = new Mat<Vec3b>(input);
                MatIndexer<Vec3b> indexer = bgra.GetIndexer();

                //輝度計算用
                int ny = 0;
                // image_rate 0 skips the loop and returns the input unchanged.
                if (image_rate != 0)
                {
                    for (int y = 0; y < input.Height; y++)
                    {
                        for (int x = 0; x < input.Width; x++)
                        {
                            Vec3b color = indexer[y, x];
                            //全色が255ならなにもしない
                            if (color.Item0 < 255)
                            {
                                // Moves the blue value image_rate percent of the way toward 255
                                // with integer division: at image_rate 50 a value of 100 becomes
                                // 155 × 50 / 100 + 100 = 177, and at 100 every value becomes 255.
                                // Green and red are left as they are. Above 100, ny exceeds 255
                                // and the byte cast keeps only its low 8 bits.
                                ny = (((255 - color.Item0) * image_rate / 100) + color.Item0);
                                color.Item0 = (byte)(ny);
                                indexer[y, x] = color;
                            }
                            else
                            {
                                color.Item0 = 255;
                                indexer[y, x] = color;
                            }
                        }
                    }
                }
                return input;
            }
            catch (Exception)
            {
                //変換後の画像を作成できず
                return null;
            }
            finally
            {
                // GC.Collect runs on every exit, whether the input or null is returned.
                GC.Collect();
            }
        }

        /// <summary>
        /// 画像に logo を挿し込む
        /// ロゴの幅は入力画像の幅の logo_size_rate %、高さは幅の1/5
        /// </summary>
        /// <param name="input"></param>
        /// <param name="path"></param>
        /// <param name="logo_size_rate"></param>
        /// <returns></returns>
        public Mat image_logo_insert(Mat input, string path, int logo_size_rate)
        {
            try
            {
                // A failure anywhere here, including reading the logo file, gives null instead of
                // an exception.
                Mat matC = new Mat(path, ImreadModes.Color);

                #region 入力画像にロゴを挿入する処理
                OpenCvSharp.Size sizeC = new OpenCvSharp.Size();
               

                //比率のサイズ比を取得する
                sizeC.Width = input.Width * logo_size_rate / 100;
                // The logo width is logo_size_rate percent of the input width and its height a
                // fifth of that, so the logo's own aspect ratio is ignored: a 2000-pixel-wide
                // input at rate 10 gives a 200 × 40 logo.
                sizeC.Height = sizeC.Width / 5;

                matC = image_resize(matC, sizeC);

                Mat<Vec3b> bgraB = new Mat<Vec3b>(input);
                MatIndexer<Vec3b> indexerB = bgraB.GetIndexer();

                Mat<Vec3b> bgraC = new Mat<Vec3b>(matC);
                MatIndexer<Vec3b> indexerC = bgraC.GetIndexer();

                // The logo is drawn over the input's top-left corner, and the input is indexed at
                // the logo's coordinates, so the resized logo has to fit inside the input. Only
                // logo pixels with blue below 255 are copied, as grey from that value, so a
                // pure-white logo background leaves the input visible.
                for (int y = 0; y < matC.Height; y++)
                {
                    for (int x = 0; x < matC.Width; x++)
                    {
                        Vec3b colorB = indexerB[y, x];
                        Vec3b colorC = indexerC[y, x];

                        if (colorC.Item0 < 255)
                        {
                            colorB.Item0 = colorC.Item0;
                            colorB.Item1 = colorC.Item0;
                            colorB.Item2 = colorC.Item0;
                            indexerB[y, x] = colorB;
                        }
                    }
                }
                #endregion

                // The input Mat itself is returned; no separate output image is created.
                return input;
            }
            catch (Exception)
            {
                //結果画像の作成できず
                return null;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// 画像をリサイズした画像を返す。
        /// 出力サイズは入力の rate % に合わせる
        /// </summary>
        /// <param name="input"></param>
        /// <param name="rate"></param>
        public Mat image_resize(Mat input, int rate)
        {
            // Mat takes rows before columns, so height comes first; both sides scale with integer
            // division, e.g. 4000 × 3000 at rate 50 gives 2000 × 1500. This Mat supplies the
            // target size to Cv2.Resize.
            Mat img1 = new Mat(input.Height * rate / 100, input.Width * rate / 100, MatType.CV_8UC1);
            Cv2.Resize(input, img1, img1.Size(), 0, 0, select_resize_alg(resize_alg));
            return img1;
        }
        /// <summary>
        /// Mat型を受けて Size のサイズにリサイズして返す
        /// </summary>
        /// <param name="input"></param>
        /// <param name="size"></param>
        private Mat image_resize(Mat input, OpenCvSharp.Size size)
        {
            // Like the percentage overload but with an explicit size; the interpolation also comes
            // from resize_alg through select_resize_alg.
            Mat img1 = new Mat(size, MatType.CV_8UC1);
            Cv2.Resize(input, img1, img1.Size(), 0, 0, select_resize_alg(resize_alg));
            return img1;
        }

        /// <summary>
        /// 使用するリサイズアルゴリズムを選択する
        /// </summary>
        /// <param name="alg"></param>
        private InterpolationFlags select_resize_alg(int alg)
        {
            // The field resize_alg is 3, so resizing uses area interpolation unless it changes;
            // unknown values fall back to cubic.
            switch (alg)
            {
                case 1:
                    return InterpolationFlags.Nearest;
                case 2:
                    return InterpolationFlags.Linear;
                case 3:
                    return InterpolationFlags.Area;
                case 4:
                    return InterpolationFlags.Cubic;
                default:
                    return InterpolationFlags.Cubic;
            }
        }

        /// <summary>
        /// 画像サイズのみのリサイズ用
        /// </summary>
        /// <param name="input"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="image_no"></param>
        public string image_resize(string input, int width, int height, byte image_no)
        {
            // GetThumbnailImage produces exactly width × height, ignoring aspect ratio; the abort
            // callback always returns false.
            System.Drawing.Image image = System.Drawing.Image.FromFile(input);

            Image thumbnail = image.GetThumbnailImage(width, height, () => false, IntPtr.Zero);
            string culc = null;
            // image_no 1 gives the prefix th_a and any other value th_b, so the A and B thumbnails
            // of files with the same name do not overwrite each other; the saved path is returned.
            if (image_no == 1)
            {
                culc = culcdir + "\\" + "th_a" + Path.GetFileName(input);
            }
            else
            {
                culc = culcdir + "\\" + "th_b" + Path.GetFileName(input);
            }

            thumbnail.Save(culc);
            thumbnail.Dispose();
            image.Dispose();
            return culc;

        }

        /// <summary>
        /// 入力画像をリサイズして保存する
        /// 出力サイズは入力の rate % に合わせる
        /// </summary>
        /// <param name="input"></param>
        /// <param name="rate"></param>
        /// <param name="image_no"></param>
        public string image_resize(string input, int rate, byte image_no)
        {
            System.Drawing.Image image = System.Drawing.Image.FromFile(input);
            //比率指定でリサイズ
            int width = image.Width * rate / 100;
            // Both sides scale by rate percent with integer division, e.g. 1234 × 567 at 50 gives
            // 617 × 283.
            int height = image.Height * rate / 100;
            Image thumbnail = image.GetThumbnailImage(width, height, () => false, IntPtr.Zero);

            string culc = null;
            // Uses the prefixes a and b, distinct from the th_a and th_b of the fixed-size
            // overload, so both kinds of output can sit in culcdir side by side.
            if (image_no == 1)
            {
                culc = culcdir + "\\" + "a" + Path.GetFileName(input);
            }
            else
            {
                culc = culcdir + "\\" + "b" + Path.GetFileName(input);
            }
            thumbnail.Save(culc);
            thumbnail.Dispose();
            image.Dispose();
            return culc;
        }

        /// <summary>
        /// 画像AとBにズレがあるか判定してあれば補正した画像ファイルを出力するメソッド
        /// 出力先は culcpathA と culcpathB
        /// 返り値はズレ量(横, 縦)
        /// </summary>
        /// <param name="pathA"></param>
        /// <param name="pathB"></param>
        /// <param name="lr"></param>
        /// <param name="count"></param>
        public int[] location_revision(string pathA, string pathB, Location_Revision lr,int count)
        {
            // Stays [0, 0] if an error occurs before the offset is stored; it is returned after
            // the catch blocks either way.
            int[] difference_2d = new int[2];
            Mat imgA = new Mat(pathA, ImreadModes.Color);
            Mat imgB = new Mat(pathB, ImreadModes.Color);

            int difference_X = 0;
            int difference_Y = 0;

            try
            {
                // All matching runs on copies shrunk to image_rate percent, which is why the
                // offset is divided by that rate further down.
                Mat originalA = image_resize(imgA, image_rate);
                Mat originalB = image_resize(imgB, image_rate);

                #region 最小ズレ値を見つける処理
                // Scans both shrunken images in row order for the first pixel whose blue value is
                // below 255, and takes the difference of the two positions as the offset. If A's
                // first such pixel is (40, 12) and B's is (43, 10), the offset is (3, −2). An
                // image with no such pixel keeps (0, 0), and B is indexed with A's dimensions.
                if (lr == Location_Revision.FirstFind)
                {
                    Mat<Vec3b> bgraA = new Mat<Vec3b>(originalA);
                    MatIndexer<Vec3b> indexerA = bgraA.GetIndexer();

                    Mat<Vec3b> bgraB = new Mat<Vec3b>(originalB);
                    MatIndexer<Vec3b> indexerB = bgraB.GetIndexer();

                    int a_x = 0;
                    int a_y = 0;
                    int b_x = 0;
                    int b_y = 0;

                    bool find_flag = false;
                    bool find_flag2 = false;

                    for (int y = 0; y < originalA.Height; y++)
                    {
                        for (int x = 0; x < originalA.Width; x++)
                        {
                            Vec3b colorA = indexerA[y, x];
                            Vec3b colorB = indexerB[y, x];

                            //基準位置の最初の1個を見つける
                            if (colorA.Item0 < 255 && (find_flag == false))
                            {
                                a_x = x;
                                a_y = y;
                                find_flag = true;
                            }
                            if (colorB.Item0 < 255 && (find_flag2 == false))
                            {
                                b_x = x;
                                b_y = y;
                                find_flag2 = true;
                            }
                            //2つ見つけた段階でforループから抜ける
                            if (find_flag)
                            {
                                if (find_flag2)
                                {
                                    // This break leaves only the x loop; the same check after it
                                    // leaves the y loop.
                                    break;
                                }
                            }
                        } // x

                        if (find_flag)
                        {
                            if (find_flag2)
                            {
                                break;
                            }
                        }
                    } // y

                    difference_X = b_x - a_x;
                    difference_Y = b_y - a_y;
                }
                #endregion

                if (lr == Location_Revision.RandumMaskTemplate)
                {
                    #region RandumMaskTemplate
                    // Each of count trials cuts a template from a random place in B and searches
                    // for it across all of A. It records the template position minus the match
                    // position as a "dx:dy" string. The most frequent string wins, so a few wrong
                    // matches do not change the result. count 0 leaves the list empty,
                    // getModeValue then throws, and the general catch reports it.
                    List<string> XYList = new List<string>();
                    Random r = new Random();
                    for (int i = 0; i < count; i++)
                    {
                        // With x_mask 8 and a reduced width of 1000 the template is 80 pixels
                        // wide; Random.Next excludes its upper bound, so the template always ends
                        // inside B.
                        int width = (x_mask * (originalA.Width) / 100);
                        int height = (y_mask * (originalA.Height) / 100);
                        // x_sta and y_sta are fields, so after this method they hold the last
                        // random position instead of their initial 20.
                        x_sta = r.Next(1, (originalA.Width - width));
                        y_sta = r.Next(1, (originalA.Height - height));

                        Rect maskRect = new Rect(x_sta, y_sta, width, height);

                        Mat mask = new Mat(originalB, maskRect);

                        //マッチングの座標比較計算用
                        OpenCvSharp.Size outSizeTemp = new OpenCvSharp.Size(originalA.Width - maskRect.Width + 1,
                            (originalA.Height - maskRect.Height + 1));
                        // One score per possible template position in A: (W − w + 1) × (H − h +
                        // 1).
                        Mat matResultTemp = new Mat(outSizeTemp, MatType.CV_32FC1);
                        Cv2.MatchTemplate(originalA, mask, matResultTemp, TemplateMatchModes.SqDiffNormed);

                        OpenCvSharp.Point minLocTemp;
                        OpenCvSharp.Point maxLocTemp;
                        // With SqDiffNormed a lower score is a better match, so the minimum
                        // location is taken as the template's position in A.
                        Cv2.MinMaxLoc(matResultTemp, out minLocTemp, out maxLocTemp);
                        mask.Release();
                        matResultTemp.Release();

                        //差分値計算用
                        XYList.Add((x_sta - minLocTemp.X).ToString() + ":" + (y_sta - minLocTemp.Y).ToString());
                    }
                    string top = getModeValue(XYList);

                    // Splitting on ':' recovers the signed integers: "-3:7" gives −3 and 7.
                    difference_X = int.Parse(top.Split(':')[0]);
                    difference_Y = int.Parse(top.Split(':')[1]);
                    #endregion
                }

                #region TemplateMatch による座標の差分計算部分の繰り返し処理による 最頻値を計算
                if (lr == Location_Revision.QuaterAreaRandumMaskTempalte)
                {
                    var xyList = new List<string>();
                    Random r = new Random();
                    // Runs count trials per quadrant, cycling i % 4 through top-left, bottom-left,
                    // top-right and bottom-right. Each trial takes the template's start from that
                    // quadrant's range in B and searches only the same quadrant of A, so the four
                    // areas contribute equally to the vote.
                    for (int i = 0; i < 4 * count; i++)
                    {

                        int origin_x = 0;
                        int origin_y = 0;

                        int width = (x_mask * (originalA.Width) / 100);
                        int height = (y_mask * (originalA.Height) / 100);

                        Mat quadrantA;
                        if (i % 4 == 0)
                        {
                            // The top-left case keeps origin (0, 0) because its search area starts
                            // at A's origin.
                            x_sta = r.Next(1, (originalA.Width - width) / 2);
                            y_sta = r.Next(1, (originalA.Height - height) / 2);

                            Rect quadrantRect = new Rect(0, 0, originalA.Width / 2, originalA.Height / 2);

                            quadrantA = new Mat(originalA, quadrantRect);
                        }
                        else if (i % 4 == 1)
                        {
                            origin_x = 0;
                            origin_y = (originalA.Height) / 2;

                            x_sta = r.Next(1, (originalA.Width - width) / 2);
                            y_sta = r.Next((originalA.Height) / 2, (originalA.Height - height));

                            Rect quadrantRect = new Rect(0, originalA.Height / 2, originalA.Width / 2, originalA.Height / 2);

                            quadrantA = new Mat(originalA, quadrantRect);
                        }
                        else if (i % 4 == 2)
                        {
                            origin_x = (originalA.Width) / 2;
                            origin_y = 0;

                            x_sta = r.Next((originalA.Width) / 2, (originalA.Width - width));
                            y_sta = r.Next(1, (originalA.Height - height) / 2);

                            Rect quadrantRect = new Rect((originalA.Width) / 2, 0, originalA.Width / 2, originalA.Height / 2);

                            quadrantA = new Mat(originalA, quadrantRect);
                        }
                        else
                        {
                            origin_x = (originalA.Width) / 2;
                            origin_y = (originalA.Height) / 2;

                            x_sta = r.Next((originalA.Width) / 2, (originalA.Width - width));
                            y_sta = r.Next((originalA.Height) / 2, (originalA.Height - height));

                            Rect quadrantRect = new Rect((originalA.Width) / 2, (originalA.Height) / 2, (originalA.Width) / 2, (originalA.Height) / 2);

                            quadrantA = new Mat(originalA, quadrantRect);
                        }

                        Rect maskRect = new Rect(x_sta, y_sta, width, height);

                        Mat mask = new Mat(originalB, maskRect);

                        //マッチングの座標比較計算用
                        OpenCvSharp.Size outSizeTemp = new OpenCvSharp.Size(quadrantA.Width - maskRect.Width + 1, (quadrantA.Height - maskRect.Height + 1));
                        Mat matResultTemp = new Mat(outSizeTemp, MatType.CV_32FC1);
                        Cv2.MatchTemplate(quadrantA, mask, matResultTemp, TemplateMatchModes.SqDiffNormed);

                        OpenCvSharp.Point minLocTemp;
                        OpenCvSharp.Point maxLocTemp;

                        // minLocTemp is relative to quadrantA, so origin_x and origin_y are
                        // subtracted as well to make the offset image-wide. A template taken at x
                        // 620 that matches at x 110 in the quadrant starting at 500 gives 620 −
                        // 110 − 500 = 10.
                        Cv2.MinMaxLoc(matResultTemp, out minLocTemp, out maxLocTemp);

                        quadrantA.Release();
                        mask.Release();
                        matResultTemp.Release();

                        //差分値計算用
                        xyList.Add((x_sta - minLocTemp.X - origin_x).ToString() + ":" + (y_sta - minLocTemp.Y - origin_y).ToString());
                    }

                    string top = getModeValue(xyList);

                    difference_X = int.Parse(top.Split(':')[0]);
                    difference_Y = int.Parse(top.Split(':')[1]);
                }
                #endregion
                originalA.Release();
                originalB.Release();

                //差分値は一見妥当ぽく思えるが，もとあったサイズをずらした差分に対応できない問題がある
                //そのため，元の画像に対する計算結果を出して計算結果を保存するようにした
                double rate = image_rate * 0.01;
                // Scales the offset back to full size and truncates toward zero: at image_rate 50
                // a reduced −7 becomes −14, and at 40 a reduced 3 becomes 7.5, stored as 7.
                difference_X = (int)(difference_X / rate);
                difference_Y = (int)(difference_Y / rate);

                // The signed offset is stored before the branches below turn negative parts into
                // absolute values, so the caller keeps the sign while the final message shows
                // magnitudes.
                difference_2d[0] = difference_X;
                difference_2d[1] = difference_Y;

                // With no offset nothing is written and the method returns here; the finally block
                // still releases both images.
                if (difference_X == 0 && difference_Y == 0)
                {
                    MessageBox.Show("ズレは検出されませんでした", "完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return difference_2d;
                }

                //ズレ補正処理
                Mat matAT;
                Mat matBT;

                //--矩形切り出しして保存する
                if (difference_X >= 0 &&
                    difference_Y >= 0) // x (+) y (+)
                {
                    //オリジナル座標を基準にズレた対象から切り出す
                    Rect aRect = new Rect(0, 0, imgA.Width - difference_X, imgA.Height - difference_Y);
                    // Non-negative dx and dy mean B's content sits further right and down, so A
                    // keeps its top-left part and B is cut from (dx, dy), both at the same size.
                    // For 1000 × 800 images and offset (10, 5), A uses (0, 0, 990, 795) and B (10,
                    // 5, 990, 795). Sizes come from each image's own dimensions, so A and B are
                    // expected to be equally large.
                    matAT = new Mat(imgA, aRect);
                    Rect bRect = new Rect(difference_X, difference_Y, imgB.Width - difference_X, imgB.Height - difference_Y);
                    matBT = new Mat(imgB, bRect);
                }
                else if (difference_X < 0 && difference_Y >= 0) // x (-) y (+)
                {
                    // A negative dx swaps the roles along x: A is cut from x = |dx| and B from x =
                    // 0; the y handling matches the first case.
                    difference_X = (Math.Abs(difference_X));
                    Rect aRect = new Rect(difference_X, 0, imgA.Width - difference_X, imgA.Height - difference_Y);
                    matAT = new Mat(imgA, aRect);
                    Rect bRect = new Rect(0, difference_Y, imgB.Width - difference_X, imgB.Height - difference_Y);
                    matBT = new Mat(imgB, bRect);
                }
                else if (difference_X >= 0 && difference_Y < 0) // x (+) y (-)
                {
                    // A negative dy swaps the roles along y: A is cut from y = |dy| and B from y =
                    // 0.
                    difference_Y = Math.Abs(difference_Y);
                    Rect aRect = new Rect(0, difference_Y, imgA.Width - difference_X, imgA.Height - difference_Y);
                    matAT = new Mat(imgA, aRect);
                    Rect bRect = new Rect(difference_X, 0, imgB.Width - difference_X, imgB.Height - difference_Y);
                    matBT = new Mat(imgB, bRect);
                }
                else // x (-) y (-)
                {
                    // Both negative: A is cut from (|dx|, |dy|) and B from its origin.
                    difference_X = Math.Abs(difference_X);
                    difference_Y = Math.Abs(difference_Y);
                    Rect aRect = new Rect(difference_X, difference_Y, imgA.Width - difference_X, imgA.Height - difference_Y);
                    matAT = new Mat(imgA, aRect);
                    Rect bRect = new Rect(0, 0, imgB.Width - difference_X, imgB.Height - difference_Y);
                    matBT = new Mat(imgB, bRect);
                }

                //保存先は culcpathA と culcpathB で決め打ちする
                Cv2.ImWrite(culcpathA, matAT);
                // Both crops go to the fixed temporary paths, replacing any files already there,
                // and are released only after being written.
                Cv2.ImWrite(culcpathB, matBT);
                matAT.Release();
                matBT.Release();
                
                //ズレ補正結果をMessage表示
                MessageBox.Show(
                    "ズレを補正しました。横 " + difference_X.ToString() + "ピクセル，" + "縦 " + difference_Y.ToString() + "ピクセル",
                    "完了",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (OpenCvSharp.OpenCvSharpException ex)
            {
                // OpenCvSharp errors are reported here; every other exception falls through to the
                // next catch.
                MessageBox.Show("エラーが発生したため処理を中断します。\n エラー詳細：" + ex.Message,
                    "エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button2);
            }
            catch (Exception ex)
            {
                MessageBox.Show("予期せぬエラーが発生したため処理を中断します。\n エラー詳細：" + ex.Message,
                    "エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button2);
            }
            finally
            {
                // Runs on every path, including the early no-offset return and both catches.
                imgA.Release();
                imgB.Release();
            }

            // After an error this holds [0, 0], or the computed signed offset if the failure came
            // after it was stored.
            return difference_2d;
        }

        /// <summary>
        /// Groups identical "dx:dy" strings, sorts the groups by size ascending and takes the last
        /// one, the most frequent. OrderBy is stable, so among groups tied on count the one that
        /// first appeared latest wins: ["1:0", "2:0"] gives "2:0", ["3:1", "0:0", "3:1"] gives
        /// "3:1". An empty list makes Last throw InvalidOperationException.
        /// </summary>
        private string getModeValue(List<string> targetList)
        {
            return targetList.GroupBy(i => i).OrderBy(val => val.Count()).Last().Key;
        }

        /// <summary>
        /// 画像ファイルの幅と高さを返す
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public int[] image_size(string path)
        {
            // Returns [width, height]. The image is read from a FileStream with image-data
            // validation turned off, and both using blocks close the file before returning.
            int[] size = new int[2];
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(fs, false, false))
            {
                size[0] = image.Width;
                size[1] = image.Height;
            }
            return size;
        }

        /// <summary>
        /// 画像の幅から処理に使用する縮小率(%)を決める
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public int culc_image_rate(string path)
        {
            int width;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(fs, false, false))
            {
                width = image.Width;
            }

            // Bands use strict greater-than: width 10001 gives 20, 10000 gives 40, 7000 gives 50
            // and 4000 gives 100. The result is a percentage of the kind image_rate and the resize
            // overloads take.
            int rate = 0;
            if (width > 10000)
            {
                rate = 20;
            }
            else if (width > 7000)
            {
                rate = 40;
            }
            else if (width > 4000)
            {
                rate = 50;
            }
            else
            {
                rate = 100;
            }
            return rate;
        }

        /// <summary>
        /// 拡張子から対応している画像ファイルか判定する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool judge_image(string path)
        {
            // The check ignores case and the leading dot, so "scan.Tif" passes; a path without an
            // extension yields an empty string and returns false.
            string extension = Path.GetExtension(path);
            string ext = extension.ToUpper().Trim('.');
            if (ext == "TIFF" || ext == "TIF" || ext == "JPG" || ext == "JPEG" || ext == "JPE" || ext == "PNG" || ext == "GIF" ||
                ext == "BMP" || ext == "DIB" || ext == "PBM" || ext == "PGM" || ext == "PPM" || ext == "PNM")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 2つの画像の特徴点(SIFT)を対応付けて，対応箇所に線を引いた画像を出力する
        /// </summary>
        /// <param name="pathA"></param>
        /// <param name="pathB"></param>
        public void FeatureMatching(string pathA, string pathB)
        {
            //画像の読み込み  
            Mat imgA = new Mat(pathA, ImreadModes.Grayscale);  //左に表示  
            Mat imgB = new Mat(pathB, ImreadModes.Grayscale);  //右に表示  
            KeyPoint[] keypointsA, keypointsB;              //画像から見つけた特徴点  
            Mat descriptorsA = new Mat();//記述子     
            Mat descriptorsB = new Mat();//記述子  

            // Arguments: 0 keeps all detected keypoints, 3 layers per octave, contrast threshold
            // 0.04, edge threshold 10, sigma 1.6.
            OpenCvSharp.Features2D.SIFT sift = OpenCvSharp.Features2D.SIFT.Create(0, 3, 0.04, 10, 1.6);//特徴量検出アルゴリズム  

            sift.DetectAndCompute(imgA, null, out keypointsA, descriptorsA, false);//特徴量の検出  

            sift.DetectAndCompute(imgB, null, out keypointsB, descriptorsB, false);//特徴量の検出  

            // Cross-checking keeps a pair only when each descriptor is the other's nearest
            // neighbour under L2 distance, so Match returns at most one match per keypoint.
            BFMatcher match = new BFMatcher(NormTypes.L2, true);  //総当たり法の対応付け  

            DMatch[] matches = match.Match(descriptorsA, descriptorsB); //対応付けの結果   
                      
            Mat imgAB = new Mat();  //違いを描画する
            // DrawMatches puts A on the left and B on the right and joins each matched pair with a
            // line; the result is saved as a TIFF in culcdir.
            Cv2.DrawMatches(imgA, keypointsA, imgB, keypointsB, matches, imgAB);//対応している箇所に直線を引く  

            Cv2.ImWrite(culcdir + "\\" + "result_Sift_image.tif", imgAB);
        }

    }
}

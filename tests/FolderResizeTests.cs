/*
 * xUnit tests for the folder resizer, driving ImageResizer directly and then the main window
 * through reflection helpers from TestSupport. DefaultResizer mirrors the window's startup
 * settings so the batch tests can check how the exif.jpg fixture is turned, resized, tagged and
 * saved. The window tests run inside RunUI, reach private controls by field name, and use Watch to
 * answer each dialog or message box that a button press opens. RunBatch wraps that pattern for a
 * whole batch and returns the message-box captions and the result lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static FolderResize.Tests.TestSupport;

namespace FolderResize.Tests
{
    public class FolderResizeTests
    {
        /// <summary>
        /// EXIF property ids read back from the new image in the assertions.
        /// </summary>
        private const int idOrientation = 0x0112, idSoftware = 0x0131;

        /// <summary>
        /// An ImageResizer set up as the form sets it from its defaults.
        /// </summary>
        private static ImageResizer DefaultResizer()
        {
            ImageResizer ir = new ImageResizer();
            ir.Resize = false;
            // Negative width, as the window holds it before any size is chosen; Resize is off
            // anyway.
            ir.ResizedWidth = -1.0f;
            // Index 0 is the choice that turns the image by its EXIF orientation, as the first
            // test shows with an orientation-6 image.
            ir.Rotation = ImageResizer.RotationChoices[0].RotateType;
            ir.AddSoftwareTag = true;
            ir.SoftwareTagText = "FolderResize: 1.0.0.0";
            ir.Quality = ImageResizer.QualityHolder.DefaultHolders()[0].Quality;
            return ir;
        }

        private static bool IsRed(Color clr)
        {
            // Loose bounds, so JPEG compression noise inside the red quadrant still counts as red.
            return clr.R > 200 && clr.G < 80 && clr.B < 80;
        }

        [Fact]
        public void Batch_TurnsByExifOrientationThenResizesKeepsTagsAndSaves()
        {
            ImageResizer ir = DefaultResizer();
            using (ImageResizer.Results rslt = ir.ResizeRotateImage(Fixture("exif.jpg"), ImageFormat.Jpeg))
            {
                Assert.True(rslt.Success, rslt.Exception?.ToString());
                // The fixture is a 40x20 landscape with orientation 6; a quarter turn clockwise
                // swaps the sides to 20x40.
                Assert.Equal(new Size(40, 20), rslt.OldSize);
                Assert.Equal(new Size(20, 40), rslt.NewSize);
                Assert.Equal(6, rslt.OldOrientation);
                Assert.Equal(ImageResizer.ERotateType.Clockwise90, rslt.RotationUsed.RotateType);
                // the red top-left quadrant of the landscape source ends at the top right
                Assert.True(IsRed(((Bitmap)rslt.ImageNew).GetPixel(15, 5)));
                // The point (5,5), left of where the red quadrant now sits, is not red, so the
                // pixels really turned.
                Assert.False(IsRed(((Bitmap)rslt.ImageNew).GetPixel(5, 5)));
                // The tag is rewritten to 1 because the pixels are now upright, while other tags,
                // including the ids at or below 0x001F, are carried over.
                Assert.Equal(1, BitConverter.ToInt16(rslt.ImageNew.GetPropertyItem(idOrientation).Value, 0));
                Assert.Equal("Acme Z1\0", Encoding.ASCII.GetString(rslt.ImageNew.GetPropertyItem(0x0110).Value));
                // AddSoftwareTag is on, so the Software tag holds SoftwareTagText with a trailing
                // NUL.
                Assert.Equal("FolderResize: 1.0.0.0\0", Encoding.ASCII.GetString(rslt.ImageNew.GetPropertyItem(idSoftware).Value));
                Assert.Contains(rslt.ImageNew.PropertyIdList, id => id <= 0x001F);
            }

            ir.Resize = true;
            // A width of 10 for the turned 20x40 image scales both sides by 0.5, giving 10x20.
            ir.ResizedWidth = 10;
            string sOut = Path.Combine(NewFolder(), "out.jpg");
            using (ImageResizer.Results rslt = ir.ResizeRotateImage(Fixture("exif.jpg"), ImageFormat.Jpeg))
            {
                Assert.Equal(new Size(10, 20), rslt.NewSize);
                // At half scale the red point (15,5) of the unscaled result lands near (8,2).
                Assert.True(IsRed(((Bitmap)rslt.ImageNew).GetPixel(8, 2)));
                rslt.SaveNewImage(sOut);
            }
            // Reopening the saved file shows that SaveNewImage wrote the resized image.
            using (Image img = Image.FromFile(sOut))
                Assert.Equal(new Size(10, 20), img.Size);
        }

        [Fact]
        public void Batch_ChosenRotationsAndRemoveAll()
        {
            ImageResizer ir = DefaultResizer();
            // index 1, taken when Repair Orientation is off, leaves the image as it is
            ir.Rotation = ImageResizer.RotationChoices[1].RotateType;
            // SuppressGPS drops every property with an id at or below 0x001F, but the Software tag
            // is still added.
            ir.SuppressGPS = true;
            using (ImageResizer.Results rslt = ir.ResizeRotateImage(Fixture("exif.jpg"), ImageFormat.Jpeg))
            {
                Assert.Equal(new Size(40, 20), rslt.NewSize);
                // With no turn the orientation tag keeps its original 6.
                Assert.Equal(6, BitConverter.ToInt16(rslt.ImageNew.GetPropertyItem(idOrientation).Value, 0));
                Assert.DoesNotContain(rslt.ImageNew.PropertyIdList, id => id <= 0x001F);
                Assert.Contains(idSoftware, rslt.ImageNew.PropertyIdList);
            }

            ir.Rotation = ImageResizer.ERotateType.Clockwise180;
            ir.RemoveAllProperties = true;
            using (ImageResizer.Results rslt = ir.ResizeRotateImage(Fixture("exif.jpg"), ImageFormat.Bmp))
            {
                Assert.Equal(new Size(40, 20), rslt.NewSize);
                // Turned 180 degrees, the red top-left quadrant of the 40x20 image covers the
                // bottom right, so (35,15) is red.
                Assert.True(IsRed(((Bitmap)rslt.ImageNew).GetPixel(35, 15)));
                // RemoveAllProperties wins over AddSoftwareTag: no property is left at all.
                Assert.Empty(rslt.ImageNew.PropertyIdList);
                Assert.Equal("180 degrees", rslt.RotationUsed.Description);
            }
        }

        [Fact]
        public void Batch_BrokenImageFailsWithItsException()
        {
            string sBroken = Path.Combine(NewFolder(), "broken.jpg");
            // Plain text in a .jpg file makes the load fail; the exception comes back in Results
            // instead of being thrown.
            File.WriteAllText(sBroken, "not an image");
            using (ImageResizer.Results rslt = DefaultResizer().ResizeRotateImage(sBroken, ImageFormat.Jpeg))
            {
                Assert.False(rslt.Success);
                Assert.NotNull(rslt.Exception);
            }
        }

        [Fact]
        public void Start_OpensWithItsDefaults()
        {
            RunUI(() =>
            {
                using (FormFldResize frm = new FormFldResize())
                {
                    // Pumping lets the window's load handling run before the defaults are read.
                    frm.Show();
                    Pump(200);
                    Assert.Equal("_RSZ", Field<TextBox>(frm, "tbxSuffix").Text);
                    Assert.Equal("ResizedFolder", Field<TextBox>(frm, "tbxFolder").Text);
                    ComboBox cbxOrient = Field<ComboBox>(frm, "cbxOrient");
                    ComboBox cbxQuality = Field<ComboBox>(frm, "cbxQuality");
                    Assert.Equal(5, cbxOrient.Items.Count);
                    Assert.Equal(0, cbxOrient.SelectedIndex);
                    Assert.True(cbxQuality.Items.Count > 1);
                    Assert.Equal(0, cbxQuality.SelectedIndex);
                    // Start stays disabled until the path box names an existing folder.
                    Assert.False(Field<Button>(frm, "butnStart").Enabled);
                    Assert.NotNull(frm.Icon);
                }
            });
        }

        /// <summary>
        /// Depth-first walk of every nested control, used to find the tree view and the OK button
        /// inside the folder dialog.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control ctl)
        {
            foreach (Control c in ctl.Controls)
            {
                yield return c;
                foreach (Control cc in AllControls(c))
                    yield return cc;
            }
        }

        [Fact]
        public void Source_FolderDialogSelectionAndTypedPathSetTheImages()
        {
            string sFolder = NewFolder();
            foreach (string sName in new[] { "a.jpg", "b.jpg", "c.jpg" })
                File.Copy(Fixture("exif.jpg"), Path.Combine(sFolder, sName));
            RunUI(() =>
            {
                using (FormFldResize frm = new FormFldResize())
                {
                    frm.Show();
                    TextBox tbxImagePath = Field<TextBox>(frm, "tbxImagePath");
                    Button butnStart = Field<Button>(frm, "butnStart");
                    Button butnOpenFolder = Field<Button>(frm, "butnOpenFolder");

                    // A path that does not exist disables Start and Open Folder, and the real
                    // folder enables them again, all through the path box's change handling.
                    tbxImagePath.Text = Path.Combine(sFolder, "missing");
                    Assert.False(butnStart.Enabled);
                    Assert.False(butnOpenFolder.Enabled);
                    tbxImagePath.Text = sFolder;
                    Assert.True(butnStart.Enabled);
                    Assert.True(butnOpenFolder.Enabled);

                    // a selection as Select Files leaves it (Mono's own file dialog can hang when a
                    // test presses Open under load): only those images are resized
                    SetField(frm, "asSelectedFiles", new[] { "a.jpg", "c.jpg" }.Select(n => Path.Combine(sFolder, n)).ToArray());
                    // Closing the box that ends the batch lets PerformClick return.
                    using (Watch(frm, f => f.Close()))
                        butnStart.PerformClick();
                    // Only a and c are resized, each written with the _RSZ suffix into the
                    // ResizedFolder sub-folder.
                    Assert.Equal(new[] { "a_RSZ.jpg", "c_RSZ.jpg" },
                        Directory.GetFiles(Path.Combine(sFolder, "ResizedFolder")).Select(Path.GetFileName).OrderBy(n => n));

                    // the folder dialog starts on the base folder; OK keeps it and drops the selection
                    using (Watch(frm, f =>
                    {
                        // OK is pressed only once the tree view holds nodes; until then the
                        // callback does nothing.
                        TreeView tvwFolders = AllControls(f).OfType<TreeView>().FirstOrDefault();
                        if (tvwFolders != null && tvwFolders.Nodes.Count > 0)
                            AllControls(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                    }))
                    {
                        Field<Button>(frm, "butnFolder").PerformClick();
                    }
                    Assert.Null(Field<string[]>(frm, "asSelectedFiles"));
                    Assert.Equal(sFolder, tbxImagePath.Text);

                    // typing drops a file selection
                    SetField(frm, "asSelectedFiles", new string[] { Path.Combine(sFolder, "a.jpg") });
                    // Any edit of the path text, here a trailing separator, clears the file
                    // selection.
                    tbxImagePath.Text = sFolder + Path.DirectorySeparatorChar;
                    Assert.Null(Field<string[]>(frm, "asSelectedFiles"));

                    // a sub-folder name of spaces counts as none; the name box has no change
                    // handler, so the suffix box makes the window check again
                    Field<TextBox>(frm, "tbxFolder").Text = "  ";
                    Field<CheckBox>(frm, "ckbxSuffix").Checked = false;
                    Assert.False(butnStart.Enabled);
                }
            });
        }

        /// <summary>
        /// Types the folder, optionally reviews, presses Start and answers every window that
        /// opens; returns the captions of the message boxes.
        /// </summary>
        private static List<string> RunBatch(string sFolder, bool bReview, Action<FormImage, string> review,
            out List<string> lstResults)
        {
            // Captions of every window other than the review window, in the order they appear.
            List<string> lstBoxes = new List<string>();
            // The watcher can meet the same box more than once; the set makes sure each one is
            // recorded and closed only once.
            HashSet<Form> setAnswered = new HashSet<Form>();
            // Filled inside the UI callback and copied to the out parameter after RunUI returns,
            // since a lambda cannot assign an out parameter.
            List<string> lstOut = null;
            RunUI(() =>
            {
                using (FormFldResize frm = new FormFldResize())
                {
                    frm.Show();
                    Field<TextBox>(frm, "tbxImagePath").Text = sFolder;
                    Field<CheckBox>(frm, "ckbxReview").Checked = bReview;
                    FormImage fiLast = null;
                    string sLastText = null;
                    using (Watch(frm, f =>
                    {
                        FormImage fi = f as FormImage;
                        if (fi != null)
                        {
                            // each image shown is answered once
                            string sText = Child(fi, "lblText").Text;
                            // The same window showing the same text means that image has already
                            // been answered.
                            if (fi == fiLast && sText == sLastText)
                                return;
                            fiLast = fi;
                            sLastText = sText;
                            review(fi, sText);
                        }
                        else if (setAnswered.Add(f))
                        {
                            lstBoxes.Add(f.Text);
                            f.Close();
                        }
                    }))
                    {
                        Field<Button>(frm, "butnStart").PerformClick();
                    }
                    // Read before the using block disposes the window.
                    lstOut = Field<ListBox>(frm, "lbxResults").Items.Cast<object>().Select(o => o.ToString()).ToList();
                }
            });
            lstResults = lstOut;
            return lstBoxes;
        }

        [Fact]
        public void Batch_FromTheFormListsEachImageAndReportsErrors()
        {
            string sFolder = NewFolder();
            File.Copy(Fixture("exif.jpg"), Path.Combine(sFolder, "IMG1.jpg"));
            File.WriteAllText(Path.Combine(sFolder, "notes.txt"), "skipped");
            List<string> lstResults;
            // Review is off, so no FormImage opens and the review callback may be null.
            List<string> lstBoxes = RunBatch(sFolder, false, null, out lstResults);

            // The single box with an empty caption is the one that ends a batch; notes.txt raises
            // no error.
            Assert.Equal(new[] { "" }, lstBoxes);
            Assert.Equal(2, lstResults.Count);
            Assert.Equal(string.Format("Folder '{0}'", sFolder), lstResults[0]);
            // Unlike DefaultResizer, the window resizes by default: the turned 20x40 image comes
            // out at 640x1280.
            Assert.Equal("IMG1_RSZ.jpg: original 40x20, new 640x1280, orientation 6 (90 degrees)", lstResults[1]);
            using (Image img = Image.FromFile(Path.Combine(sFolder, "ResizedFolder", "IMG1_RSZ.jpg")))
                Assert.Equal(new Size(640, 1280), img.Size);

            // an empty folder and a broken image each give an error box before the closing one
            string sEmpty = NewFolder();
            // An empty folder, and then one whose only image is unreadable, each raise Application
            // Error before the closing box.
            Assert.Equal(new[] { "Application Error", "" }, RunBatch(sEmpty, false, null, out lstResults));
            File.WriteAllText(Path.Combine(sEmpty, "broken.jpg"), "not an image");
            Assert.Equal(new[] { "Application Error", "" }, RunBatch(sEmpty, false, null, out lstResults));
            // lstResults comes from the broken-image run, which lists nothing, not even the folder
            // line.
            Assert.Empty(lstResults);
        }

        [Fact]
        public void Review_AcceptSavesSkipPassesClosingStops()
        {
            string sFolder = NewFolder();
            foreach (string sName in new[] { "a.jpg", "b.jpg", "c.jpg", "d.jpg" })
                File.Copy(Fixture("exif.jpg"), Path.Combine(sFolder, sName));
            List<string> lstTexts = new List<string>();
            List<string> lstResults;
            // The first image is accepted, the second skipped and the third window closed, which
            // counts as Stop, so the fourth never shows.
            RunBatch(sFolder, true, (fi, sText) =>
            {
                lstTexts.Add(sText);
                if (lstTexts.Count == 1)
                    ((Button)Child(fi, "butnAccept")).PerformClick();
                else if (lstTexts.Count == 2)
                    ((Button)Child(fi, "butnSkip")).PerformClick();
                else
                    fi.Close();
            }, out lstResults);

            Assert.Equal(3, lstTexts.Count);
            Assert.Contains("original 40x20, new 640x1280.", lstTexts[0]);
            string[] asSaved = Directory.GetFiles(Path.Combine(sFolder, "ResizedFolder")).Select(Path.GetFileName).ToArray();
            // Only the accepted image was written.
            Assert.Single(asSaved);
            // The folder line plus one line for the accepted image; the skipped image is not
            // listed.
            Assert.Equal(2, lstResults.Count);
            Assert.StartsWith(asSaved[0] + ": original 40x20", lstResults[1]);
        }

        [Fact]
        public void OpenFolder_StartsExplorerOnTheBaseFolder()
        {
            string sFolder = NewFolder();
            string sBin = NewFolder();
            string sRecord = Path.Combine(sBin, "record.txt");
            string sExplorer = Path.Combine(sBin, "Explorer.exe");
            // A shell script named Explorer.exe, placed first on PATH, records the argument the
            // window starts it with.
            File.WriteAllText(sExplorer, "#!/bin/sh\necho \"$1\" > \"" + sRecord + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + sExplorer + "\"").WaitForExit();
            string sPath = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", sBin + Path.PathSeparator + sPath);
            try
            {
                RunUI(() =>
                {
                    using (FormFldResize frm = new FormFldResize())
                    {
                        frm.Show();
                        Field<TextBox>(frm, "tbxImagePath").Text = sFolder;
                        Field<Button>(frm, "butnOpenFolder").PerformClick();
                    }
                });
                // The started process runs on its own, so the test polls for up to about five
                // seconds (100 tries of 50 ms), then waits a little longer for the write to
                // finish.
                for (int i = 0; i < 100 && !File.Exists(sRecord); i++)
                    System.Threading.Thread.Sleep(50);
                System.Threading.Thread.Sleep(100);
                Assert.Equal(sFolder, File.ReadAllText(sRecord).Trim());
            }
            finally
            {
                // PATH belongs to the whole process, so it is put back even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("PATH", sPath);
            }
        }

        [Fact]
        public void Help_ShowsTheAboutDialog()
        {
            string sAbout = null;
            RunUI(() =>
            {
                using (FormFldResize frm = new FormFldResize())
                {
                    frm.Show();
                    using (Watch(frm, f =>
                    {
                        // Records the class name when anything other than FormAbout opens, so a
                        // failure shows what opened instead.
                        sAbout = (f is FormAbout) ? Child(f, "lblName").Text : f.GetType().Name;
                        ((Button)Child(f, "butnOK")).PerformClick();
                    }))
                    {
                        Field<Button>(frm, "butnHelp").PerformClick();
                    }
                }
            });
            Assert.StartsWith("FolderResize", sAbout);
            Assert.Contains("Version 1.0.0.0", sAbout);
        }

        [Fact]
        public void Close_EndsTheProgram()
        {
            RunUI(() =>
            {
                // No using block here, because the Close button is what ends the window.
                FormFldResize frm = new FormFldResize();
                frm.Show();
                Pump(100);
                Field<Button>(frm, "butnClose").PerformClick();
                Pump(100);
                Assert.False(frm.Visible);
                // No form of any kind is left open after Close.
                Assert.Empty(Application.OpenForms.Cast<Form>());
            });
        }
    }
}

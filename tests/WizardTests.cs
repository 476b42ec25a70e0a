/*
 * Drives the wizard end to end against the PhotoService stub, started once on a background thread
 * over a fresh temporary folder that holds one album, Holiday. The tests call Next directly in
 * place of button clicks and approve the frob themselves by requesting the auth URL. They also
 * check ResizeImage on its own, and that an unreadable list gives no files and a token request
 * before approval is refused.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace ZaldeDex
{
    /// <summary>Testy pruvodce proti nahradni fotosluzbe na docasne slozce alb</summary>
    public class WizardTests
    {
        /// <summary>
        /// Reads the same setting as PhotoUploader, so the wizard and the stub use one address.
        /// </summary>
        static string url = ConfigurationManager.AppSettings["ServiceUrl"], folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        static WizardTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Holiday"));
            // A background thread, so the stub's endless loop does not keep the test process
            // alive.
            new Thread(() => PhotoService.Run(url, folder)) { IsBackground = true }.Start();
            // the opened browser does nothing; the tests approve as the user would
            Environment.SetEnvironmentVariable("BROWSER", "true");
            // Gives the listener time to start before the first request.
            Thread.Sleep(1000);
        }

        static string Draw(int width, int height)
        {
            // The file is named by its width, and the upload keeps that name in the album.
            string path = Path.Combine(folder, width + ".png");
            new Bitmap(width, height).Save(path);
            return path;
        }

        [Fact]
        public void UploadsListedPhotosToChosenAlbum()
        {
            string list = Path.Combine(folder, "list.txt"), small = Draw(300, 200);
            // The empty line must be skipped, leaving two files.
            File.WriteAllLines(list, new[] { Draw(2000, 1000), "", small });
            var wizard = new PhotoUploader(list, "en-US");
            wizard.Show();
            Assert.Null(wizard.Next());
            // Approves the frob as the user would in the browser.
            new WebClient().DownloadString(url + "auth?frob=" + wizard.frob);
            Assert.Null(wizard.Next());
            wizard.albums.SelectedItem = "Holiday";
            Assert.Null(wizard.Next());
            // The default 1024 px size stays selected.
            Assert.Null(wizard.Next());
            Assert.Equal(Strings.STR_COPYSUCCESSTITLE1, wizard.title1.Text);
            Assert.Null(wizard.Next());
            Assert.True(wizard.IsDisposed);
            // 300x200 is within 1024, so its bytes arrive unchanged.
            Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(Path.Combine(folder, "Holiday", "300.png")));
            // Holds JPEG data despite the .png name; Image.FromFile reads it by content.
            Assert.Equal(new Size(1024, 512), Image.FromFile(Path.Combine(folder, "Holiday", "2000.png")).Size);
        }

        [Fact]
        public void CustomSizeScalesLargerImageInProportion()
        {
            // 300x200 capped at 150 gives 300*150/300=150 by 200*150/300=100.
            Assert.Equal(new Size(150, 100), Image.FromStream(new MemoryStream(PhotoUploader.ResizeImage(Draw(300, 200), resize_type.RESIZE_USER, 150))).Size);
        }

        [Fact]
        public void SignInBeforeApprovalAndUnreadableListAreRefused()
        {
            // Passing a folder as the list makes reading it fail, so no files are loaded.
            var wizard = new PhotoUploader(folder, "en-US");
            Assert.Empty(wizard.files);
            Assert.Null(wizard.Next());
            // Asking for a token before approval is refused, which gives STR_LOGINERROR.
            Assert.Equal(Strings.STR_LOGINERROR, wizard.Next());
        }
    }
}

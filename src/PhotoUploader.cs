/*
 * A five-step wizard window reads a list of photo paths and signs the user in to a web photo
 * service by a frob and token exchange in the browser. It then lets the user pick an album and a
 * size, and uploads every listed photo. The single button drives it all: each click runs Next,
 * which acts on the current page field and then calls Page to show the following step, and any
 * text it returns goes to Error as a message box. The WebClient, frob and token persist across
 * clicks, so the steps must run in order: frob before token, and token before albums and uploads.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ZaldeDex.Tests")]

namespace ZaldeDex
{
    /// <summary>Hlavni okno, pruvodce prihlasenim a nahranim fotografii do alba</summary>
    class PhotoUploader : Form
    {
        /// <summary>Stav: klient sluzby z nastaveni, prihlaseni, soubory ze seznamu, stranka</summary>
        WebClient client = new WebClient { BaseAddress = ConfigurationManager.AppSettings["ServiceUrl"], Encoding = Encoding.UTF8 };
        /// <summary>
        /// frob is fetched on page 0 and exchanged for token on page 1, and token then authorizes
        /// the album and upload requests.
        /// </summary>
        internal string frob, token;
        /// <summary>
        /// Starts empty, so a list that can't be read leaves zero files, and the window then closes
        /// on load.
        /// </summary>
        internal string[] files = { };
        /// <summary>
        /// Selects what Next does: 0 to 4 are wizard steps, and 5 or anything else closes the
        /// window.
        /// </summary>
        int page;
        /// <summary>Ovladaci prvky okna a jeho stranek</summary>
        internal Label title1 = new Label(), title2 = new Label();
        Button button = new Button { Bounds = new Rectangle(250, 225, 160, 25) };
        FlowLayoutPanel body = new FlowLayoutPanel { Bounds = new Rectangle(10, 60, 400, 160), FlowDirection = FlowDirection.TopDown };
        internal ComboBox albums = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Next casts the index of the checked button to resize_type, so this order must match that
        /// enum; 1024 px is preselected.
        /// </summary>
        RadioButton[] sizes = { new RadioButton { Text = "Full size" }, new RadioButton { Text = "1024 px", Checked = true }, new RadioButton { Text = "Custom (px)" } };
        /// <summary>
        /// Minimum stays at the NumericUpDown default of 0, and a custom size of 0 makes each
        /// scaled image fail, so that file counts as failed.
        /// </summary>
        NumericUpDown user = new NumericUpDown { Maximum = 10000, Value = 1024 };
        ProgressBar progress = new ProgressBar();

        /// <summary>Nacte seznam souboru a sestavi okno</summary>
        public PhotoUploader(string path, string lang)
        {
            // Set first so that every resource lookup, including the load-time error, uses the
            // requested language.
            Strings.Culture = new CultureInfo(lang);
            try
            {
                // Drops blank and whitespace-only lines but keeps the other lines untrimmed; for
                // example, a list of a path, an empty line and a path gives two files.
                files = Array.FindAll(File.ReadAllLines(path), line => line.Trim() != "");
            }
            catch (Exception)
            {
                // an unreadable list leaves no file
            }
            ClientSize = new Size(420, 260);
            title1.Font = new Font(Font, FontStyle.Bold);
            title1.Bounds = new Rectangle(10, 10, 400, 20);
            title2.Bounds = new Rectangle(10, 35, 400, 20);
            // Page is reached only after a step succeeds, so on an error the page stays the same
            // and the next click retries that step.
            button.Click += (sender, e) => Error(Next());
            // The error and Close are deferred to the Load event, so they run when the window is
            // first shown.
            if (files.Length == 0)
                Load += (sender, e) =>
                {
                    Error(Strings.STR_READFILELISTERROR);
                    Close();
                };
            Controls.AddRange(new Control[] { title1, title2, body, button });
            Page(0, "STR_AUTENTICATION", Strings.STR_AUTHENTICATE);
        }

        /// <summary>Zobrazi stranku: nadpisy podle jmena, text tlacitka a ovladaci prvky</summary>
        void Page(int number, string name, string text, params Control[] controls)
        {
            page = number;
            // Titles come from resource names built from the prefix; for example,
            // "STR_COPYSUCCESS" reads STR_COPYSUCCESSTITLE1 and STR_COPYSUCCESSTITLE2.
            title1.Text = Strings.ResourceManager.GetString(name + "TITLE1", Strings.Culture);
            title2.Text = Strings.ResourceManager.GetString(name + "TITLE2", Strings.Culture);
            button.Text = text;
            // Only the uploading page disables the button, and page 5 enables it again.
            button.Enabled = number != 4;
            body.Controls.Clear();
            body.Controls.AddRange(controls);
            // Forces a repaint now, because the network calls that follow block the UI thread.
            Refresh();
        }

        /// <summary>Provede akci tlacitka na zobrazene strance, vrati text chyby nebo null</summary>
        internal string Next()
        {
            try
            {
                if (page == 0)
                {
                    frob = client.DownloadString("frob");
                    // The auth link is built from the service's base address so that the user's
                    // browser opens it directly.
                    string auth = client.BaseAddress + "auth?frob=" + Uri.EscapeDataString(frob);
                    try
                    {
                        Process.Start(auth);
                    }
                    catch (Win32Exception)
                    {
                        // Mono on Linux can't start a URL itself
                        Process.Start("xdg-open", auth);
                    }
                    Page(1, "STR_COMPLETE_AUTENTICATION", Strings.STR_COMPLETE_AUTHENTICATION);
                }
                else if (page == 1)
                {
                    // Before approval the service answers with an error, which gives
                    // STR_LOGINERROR and leaves page at 1 so the user can retry.
                    token = client.DownloadString("token?frob=" + Uri.EscapeDataString(frob));
                    title2.Text = Strings.STR_LOADIGALBUMS;
                    Refresh();
                    // Album names come one per line, and empty entries are removed.
                    albums.Items.AddRange(client.DownloadString("albums?token=" + Uri.EscapeDataString(token)).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    Page(2, "STR_ALBUMSELECT", Strings.STR_NEXT, albums);
                }
                else if (page == 2)
                    Page(3, "STR_RESIZE", Strings.STR_NEXT, sizes[0], sizes[1], sizes[2], user);
                else if (page == 3)
                {
                    Page(4, "STR_IMAGEUPLOADING", Strings.STR_NEXT, progress);
                    var type = (resize_type)Array.FindIndex(sizes, size => size.Checked);
                    bool failed = false;
                    // The bar advances once per file, whether that file's upload succeeded or not.
                    progress.Maximum = files.Length;
                    foreach (string file in files)
                    {
                        // Any failure reading, resizing or sending one file only marks the run as
                        // failed, and the loop goes on with the rest.
                        try
                        {
                            client.UploadData("upload?token=" + Uri.EscapeDataString(token) + "&album=" + Uri.EscapeDataString(albums.Text) + "&name=" + Uri.EscapeDataString(Path.GetFileName(file)), ResizeImage(file, type, (int)user.Value));
                        }
                        catch (Exception)
                        {
                            failed = true;
                        }
                        progress.Value++;
                        progress.Refresh();
                    }
                    Page(5, failed ? "STR_COPYERROR" : "STR_COPYSUCCESS", Strings.STR_END);
                }
                else
                    Close();
            }
            catch (WebException e)
            {
                // A WebException with no response means the service could not be reached;
                // otherwise page 0 maps to the auth error and later pages to the login error.
                return e.Response == null ? Strings.STR_CONNECTERROR : page == 0 ? Strings.STR_AUTH_ERROR : Strings.STR_LOGINERROR;
            }
            catch (Win32Exception)
            {
                // Reached when neither Process.Start nor xdg-open could open the auth link.
                return Strings.STR_AUTH_ERROR;
            }
            return null;
        }

        /// <summary>Vrati data souboru, obrazek s delsi stranou nad zvolenou velikost zmenseny jako JPEG</summary>
        internal static byte[] ResizeImage(string file, resize_type type, int user)
        {
            byte[] data = File.ReadAllBytes(file);
            if (type == resize_type.RESIZE_FULLSIZE)
                return data;
            // Standard size caps the longer side at 1024 px; any other non-full type uses the
            // user's value.
            int max = type == resize_type.RESIZE_STANDARD ? 1024 : user;
            var image = Image.FromStream(new MemoryStream(data));
            int side = Math.Max(image.Width, image.Height);
            // Images already within the limit keep their original bytes and format.
            if (side <= max)
                return data;
            var stream = new MemoryStream();
            // Multiplying before dividing keeps the aspect ratio in integers; 2000x1000 with max
            // 1024 gives 2000*1024/2000=1024 by 1000*1024/2000=512, always saved as JPEG.
            new Bitmap(image, image.Width * max / side, image.Height * max / side).Save(stream, ImageFormat.Jpeg);
            return stream.ToArray();
        }

        /// <summary>Zobrazi chybu, je-li nejaka</summary>
        void Error(string text)
        {
            // null means the step succeeded, so nothing is shown.
            if (text != null)
                MessageBox.Show(text, Strings.STR_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

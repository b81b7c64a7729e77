/*
 * A WinForms list tile that shows a title and an icon taken from a dictionary assigned to
 * DataSource. The icon is downloaded on a background task. The shared field pendingIconUrl decides
 * whether that download may still replace the picture, so only the latest assignment's icon is
 * shown. Pressing the label or icon raises SelectedItemEvent. SetSelected(true) then opens the
 * item's web address in the default browser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using HZH_Controls.Controls;

namespace Install
{
    public class Form4ListViewItem : UCControlBase, IListViewItem
    {
        /// <summary>
        /// Holds the assigned value as given. The getter returns it even when it was not a
        /// dictionary and so was shown as a placeholder.
        /// </summary>
        private object m_dataSource;
        private Label lblTitle;
        private PictureBox pictureIcon;
        private string url;
        /// <summary>
        /// Icon address from the most recent DataSource assignment. For example, if icon A is
        /// assigned and then icon B, and A finishes downloading last, A no longer equals B, so A's
        /// image is disposed instead of shown.
        /// </summary>
        private string pendingIconUrl;

        public object DataSource
        {
            get { return m_dataSource; }
            set
            {
                m_dataSource = value;
                try
                {
                    // Any value that is not a Dictionary<string, object>, null included, shows the
                    // loading text and clears the icon, url and pending icon.
                    var dict = value as Dictionary<string, object>;
                    if (dict == null)
                    {
                        // The using captures the current image before Image is set to null, so the
                        // old bitmap is detached first and then disposed.
                        lblTitle.Text = "加载中..."; using (pictureIcon.Image) pictureIcon.Image = null; url = string.Empty; pendingIconUrl = null; return;
                    }

                    // Missing keys give an empty title, an empty url and a null icon. A key whose
                    // value is null also gives an empty string, so no download starts.
                    lblTitle.Text = dict.ContainsKey("name") ? Convert.ToString(dict["name"]) : "";
                    url = dict.ContainsKey("url") ? Convert.ToString(dict["url"]) : string.Empty;
                    string icon = dict.ContainsKey("icon") ? Convert.ToString(dict["icon"]) : null;

                    // 清空旧图
                    using (pictureIcon.Image) pictureIcon.Image = null;
                    pendingIconUrl = icon;

                    if (!string.IsNullOrEmpty(icon))
                    {
                        // 异步、带超时、吞掉异常，避免 TaskScheduler 未观察异常和 UI 挂起
                        Task.Run(() =>
                        {
                            try
                            {
                                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(icon);
                                req.Method = "GET";
                                // Each wait is capped at 5000 ms: Timeout covers getting the
                                // response, and ReadWriteTimeout covers the stream reads.
                                req.Timeout = 5000;
                                req.ReadWriteTimeout = 5000;
                                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                                using (Stream st = resp.GetResponseStream())
                                {
                                    // Image.FromStream reads from its stream for as long as the
                                    // image lives, so it gets a copy that is never closed.
                                    var ms = new MemoryStream();
                                    st.CopyTo(ms);
                                    var img = Image.FromStream(ms);
                                    // 确认仍是当前项的图标请求
                                    if (pendingIconUrl == icon)
                                    {
                                        // Setting Image must happen on the UI thread, and the check is
                                        // made again there, as DataSource may change meanwhile.
                                        // BeginInvoke throws if the handle is not created or already
                                        // gone, and the image is then dropped.
                                        try
                                        {
                                            this.BeginInvoke((MethodInvoker)(() =>
                                            {
                                                if (pendingIconUrl == icon) { using (pictureIcon.Image) pictureIcon.Image = img; }
                                                else img.Dispose();
                                            }));
                                        }
                                        catch { img.Dispose(); }
                                    }
                                    else img.Dispose();
                                }
                            }
                            catch
                            {
                            }
                        });
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Raised with this tile as sender and the MouseEventArgs of the press.
        /// </summary>
        public event EventHandler SelectedItemEvent;

        public Form4ListViewItem()
        {
            InitializeComponent();
            // 整项点击触发
            lblTitle.MouseDown += lblTitle_MouseDown;
            // Only presses on the label or the icon are wired, not on the tile's own uncovered
            // area.
            pictureIcon.MouseDown += lblTitle_MouseDown;
        }

        private void lblTitle_MouseDown(object sender, MouseEventArgs e)
        {
            if (SelectedItemEvent != null) SelectedItemEvent(this, e);
        }

        public void SetSelected(bool blnSelected)
        {
            if (blnSelected)
            {
                // 使用默认浏览器打开链接
                Uri uri;
                if (!string.IsNullOrEmpty(url)
                    && Uri.TryCreate(url, UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            else
            {
                this.FillColor = System.Drawing.Color.White;
            }
            this.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixed pixel layout: a 60×60 zoomed icon near the top, with the title below it.
        /// AutoScaleMode None keeps these sizes unscaled.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.pictureIcon = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();

            // lblTitle
            this.lblTitle.Location = new System.Drawing.Point(5, 70);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(107, 50);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;

            // pictureIcon
            this.pictureIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureIcon.Size = new System.Drawing.Size(60, 60);
            this.pictureIcon.Location = new System.Drawing.Point(30, 10);

            // 控件自身
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pictureIcon);
            this.FillColor = System.Drawing.Color.White;
            this.IsRadius = true;
            this.IsShowRect = false;
            this.Name = "Form4ListViewItem";
            this.RectColor = System.Drawing.Color.FromArgb(232, 232, 232);
            this.Size = new System.Drawing.Size(107, 96);
            this.ResumeLayout(false);
        }
    }
}

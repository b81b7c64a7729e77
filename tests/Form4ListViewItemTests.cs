/*
 * Tests Form4ListViewItem only through its public members and its single Label and PictureBox
 * children. Icons come from a one-shot loopback HTTP server. Pump runs the message loop until a
 * condition holds, which gives the tile a chance to finish work posted to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Install;
using Xunit;

public class Form4ListViewItemTests
{
    // Serves one PNG on loopback after intDelay milliseconds and returns its URL.
    private static string ServeIcon(int intDelay)
    {
        // Binding port 0 lets the system choose a free port, and the probe is stopped so
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int intPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + intPort + "/");
        listener.Start();
        var png = new MemoryStream();
        using (var bmp = new Bitmap(4, 4)) bmp.Save(png, ImageFormat.Png);
        // Answers exactly one request with the 4x4 PNG after the delay, then stops the listener,
        // so each URL serves a single download.
        Task.Run(() =>
        {
            var ctx = listener.GetContext();
            Thread.Sleep(intDelay);
            ctx.Response.ContentLength64 = png.Length;
            ctx.Response.OutputStream.Write(png.ToArray(), 0, (int)png.Length);
            ctx.Response.Close();
            listener.Stop();
        });
        return "http://127.0.0.1:" + intPort + "/icon.png";
    }

    private static void Pump(Func<bool> done, int intTimeout)
    {
        // Ends quietly on timeout; the caller's assertions decide whether the wait succeeded.
        var until = DateTime.Now.AddMilliseconds(intTimeout);
        while (!done() && DateTime.Now < until)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Single throws unless there is exactly one Label, so this also checks the tile's layout.
    /// </summary>
    private static Label Title(Form4ListViewItem item) { return item.Controls.OfType<Label>().Single(); }

    private static PictureBox Icon(Form4ListViewItem item) { return item.Controls.OfType<PictureBox>().Single(); }

    private static Form4ListViewItem Tile(object dataSource)
    {
        var item = new Form4ListViewItem();
        // Reading Handle creates the window handle before DataSource is set, as the example does
        // by adding tiles after the form has loaded.
        var handle = item.Handle;
        item.DataSource = dataSource;
        return item;
    }

    [Fact]
    public void TileShowsNameAndDownloadedIcon()
    {
        var item = Tile(new Dictionary<string, object> { { "name", "A" }, { "url", "http://a/" }, { "icon", ServeIcon(0) } });
        Pump(() => Icon(item).Image != null, 10000);
        Assert.Equal("A", Title(item).Text);
        Assert.NotNull(Icon(item).Image);
    }

    [Fact]
    public void TileWithoutKeysIsEmptyAndOtherValuesLoad()
    {
        var item = Tile(new Dictionary<string, object>());
        Assert.Equal("", Title(item).Text);
        Assert.Null(Icon(item).Image);
        // A Dictionary<string, string> is not a Dictionary<string, object>, so the test expects
        // the loading text instead of the name "A".
        item.DataSource = new Dictionary<string, string> { { "name", "A" } };
        Assert.Equal("加载中...", Title(item).Text);
    }

    [Fact]
    public void ResetToLoadingDropsSlowIcon()
    {
        // The icon arrives after one second, but DataSource is reset to null before that. The 4
        // second pump then runs to its end, and the late image must not be applied.
        var item = Tile(new Dictionary<string, object> { { "name", "A" }, { "icon", ServeIcon(1000) } });
        item.DataSource = null;
        Pump(() => Icon(item).Image != null, 4000);
        Assert.Equal("加载中...", Title(item).Text);
        Assert.Null(Icon(item).Image);
    }

    [Fact]
    public void MouseDownOnTitleAndIconSelectsTile()
    {
        var item = Tile(null);
        var senders = new List<object>();
        item.SelectedItemEvent += (sender, e) => senders.Add(sender);
        // OnMouseDown is protected, so reflection is used to raise MouseDown on the child
        // controls. The handler must see the tile as sender, not the child.
        var onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
        var args = new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) };
        onMouseDown.Invoke(Title(item), args);
        onMouseDown.Invoke(Icon(item), args);
        Assert.Equal(new object[] { item, item }, senders);
    }

    [Fact]
    public void SelectOpensOnlyHttpLinksAndDeselectResetsFill()
    {
        // An empty, relative or non-http URL must be selectable without an exception.
        foreach (string url in new[] { "", "page.html", "ftp://127.0.0.1/" })
        {
            var item = Tile(new Dictionary<string, object> { { "url", url } });
            Assert.Null(Record.Exception(() => item.SetSelected(true)));
        }
        var link = Tile(new Dictionary<string, object> { { "url", "http://127.0.0.1/" } });
        // The test takes a Win32Exception as the sign that the tile tried to open the http link.
        Assert.Throws<Win32Exception>(() => link.SetSelected(true));
        // Deselecting must reset the fill to white, whatever colour was set before.
        link.FillColor = Color.Red;
        link.SetSelected(false);
        Assert.Equal(Color.White, link.FillColor);
    }
}

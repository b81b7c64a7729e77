/*
 * Parses each command-line argument into a key/value dictionary and shows one Form4ListViewItem
 * tile per argument inside a flow panel. The variable selected is shared by every tile's
 * SelectedItemEvent handler, so at most one tile is left selected: selecting a tile first
 * deselects the one chosen before it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Install
{
    // Hosts one tile per argument "name=…;url=…;icon=…" as a list view does.
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            var form = new Form { Text = "Install", Width = 480, Height = 320 };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            Form4ListViewItem selected = null;
            // Tiles are added once the window has a handle, so that a downloaded icon can reach them.
            form.Load += (sender, e) =>
            {
                foreach (string arg in args)
                {
                    var dict = new Dictionary<string, object>();
                    foreach (string field in arg.Split(';'))
                    {
                        // The split happens at the first '=', so "url=a=b" gives key "url" and
                        // value "a=b"; fields without '=' or starting with '=' are skipped, and a
                        // repeated key keeps its last value.
                        int intIndex = field.IndexOf('=');
                        if (intIndex > 0) dict[field.Substring(0, intIndex)] = field.Substring(intIndex + 1);
                    }
                    var item = new Form4ListViewItem();
                    panel.Controls.Add(item);
                    item.DataSource = dict;
                    item.SelectedItemEvent += (s, ev) =>
                    {
                        // Selecting the same tile again skips the deselect and only reselects it.
                        if (selected != null && selected != item) selected.SetSelected(false);
                        selected = item;
                        item.SetSelected(true);
                    };
                }
            };
            Application.Run(form);
        }
    }
}

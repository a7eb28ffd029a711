/*
 * Drives the settings editor form through its menus and checks both what it shows and what ends up
 * in an XML file on disk. Run writes the XML to a temporary file, builds the form on its own STA
 * thread and calls the test body there. Helpers reach the form's private controls by reflection,
 * and each modal dialog a menu opens takes the next queued answer. Setting and Categories load the
 * file again on every call, so assertions see what was saved rather than what the form holds in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CDRSettings;
using Xunit;

namespace SensorPlugin.Tests.Settings
{
    // Drives the settings editor as Main builds it, on a display (run the tests under xvfb-run).
    // Modal dialogs are answered in order by a timer on the form's own thread.
    public class SettingsEditorTests
    {
        /// <summary>
        /// Every category name in the sample begins with this backslash-separated path, which the
        /// editor's tree splits into nested nodes.
        /// </summary>
        const string Cdr = @"Software\Melretra Technologies, Inc.\CDR";
        const string Sample = "<CDRSettings><category name=\"" + Cdr + "\\Data\"><setting name=\"Library\" type=\"string\" value=\"CDRDataDB\"/></category>"
            + "<category name=\"" + Cdr + "\\Directories\"><setting name=\"Viewsets\" type=\"string\" value=\"v\"/></category></CDRSettings>";

        /// <summary>
        /// A new file name per test, since xUnit builds a new instance of the class for each test.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), "CDRSettings-" + Guid.NewGuid().ToString("N") + ".xml");

        /// <summary>
        /// Reads a private instance field of the form by name; a misspelled name makes GetField
        /// return null and the call throw.
        /// </summary>
        static T Field<T>(frmMain fm, string name) =>
            (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fm);

        /// <summary>
        /// PerformClick runs the menu item's Click handler on the calling thread, so it returns
        /// only after any dialog that handler shows has been answered.
        /// </summary>
        static void Click(frmMain fm, string menu) => Field<MenuItem>(fm, menu).PerformClick();

        static void Select(frmMain fm, string path)
        {
            var tree = Field<TreeView>(fm, "treeNodes");
            // First throws when no node has this full path, which fails the test at once; the list
            // that Rows reads follows the selected node.
            tree.SelectedNode = Flatten(tree.Nodes).First(n => n.FullPath == path);
        }

        /// <summary>
        /// Depth-first, each node before its children, which is the order
        /// Load_ShowsCategoriesAndSettings expects.
        /// </summary>
        static IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes)));

        /// <summary>
        /// Each row becomes name|type|value, for example Library|string|CDRDataDB for the sample's
        /// Data category.
        /// </summary>
        static string[] Rows(frmMain fm) => Field<ListView>(fm, "listSettings").Items.Cast<ListViewItem>()
            .Select(i => i.Text + "|" + i.SubItems[1].Text + "|" + i.SubItems[2].Text).ToArray();

        /// <summary>
        /// Returns null when the category or the setting is absent, which the rename and delete
        /// checks rely on.
        /// </summary>
        XmlElement Setting(string category, string name)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement.ChildNodes.Cast<XmlElement>().Where(c => c.GetAttribute("name") == category)
                .SelectMany(c => c.ChildNodes.Cast<XmlElement>()).FirstOrDefault(s => s.GetAttribute("name") == name);
        }

        string[] Categories()
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement.ChildNodes.Cast<XmlElement>().Select(c => c.GetAttribute("name")).ToArray();
        }

        /// <summary>
        /// The check runs on a thread-pool thread because a mutex belongs to the thread that holds
        /// it and can be re-entered by that thread, so WaitOne(0) on the form's thread could
        /// succeed while the form still holds it. When taken, it is released at once so the form
        /// can take it again.
        /// </summary>
        static bool FileLockIsFree(frmMain fm) => System.Threading.Tasks.Task.Run(() =>
        {
            var mutex = new Mutex(false, fm.XML_GLOBAL_MUTEX);
            bool free = mutex.WaitOne(0);
            if (free) mutex.ReleaseMutex();
            return free;
        }).Result;

        /// <summary>
        /// Setting DialogResult on a modal form closes it and makes ShowDialog return that value.
        /// </summary>
        static Action<Form> Yes => f => f.DialogResult = DialogResult.Yes;

        static Action<Form> Ok => f => f.DialogResult = DialogResult.OK;

        /// <summary>
        /// Fills the edit dialog's properties and confirms through its accept button, so the
        /// dialog's own OK handling runs.
        /// </summary>
        static Action<Form> Edit(string name, string type, string value) => f =>
        {
            var dlg = (frmEditSetting)f;
            dlg.SettingName = name;
            dlg.SettingType = type;
            dlg.SettingValue = value;
            f.AcceptButton.PerformClick();
        };

        /// <summary>
        /// Single throws when the dialog has no text box or more than one; passing false presses
        /// the cancel button instead.
        /// </summary>
        static Action<Form> Input(string text, bool ok = true) => f =>
        {
            f.Controls.OfType<TextBox>().Single().Text = text;
            (ok ? f.AcceptButton : f.CancelButton).PerformClick();
        };

        // Builds the form as Main does and runs the body on an STA thread, answering each dialog
        // that opens with the next answer; fails if it does not finish in time.
        void Run(string xml, Action<frmMain> body, params Action<Form>[] answers)
        {
            // The file is written before the editor thread starts, so the form loads exactly this
            // text.
            File.WriteAllText(file, xml);
            var queue = new Queue<Action<Form>>(answers);
            Exception error = null;
            // The editor runs on its own thread so this thread can time it out with Join; a dialog
            // nobody answers would otherwise block the test run.
            var thread = new Thread(() =>
            {
                try
                {
                    // SetApplicationCulture is private and static, so reflection is the only way
                    // to call it from here.
                    typeof(frmMain).GetMethod("SetApplicationCulture", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                    using (var fm = new frmMain())
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        // A Windows Forms timer ticks on the thread that created it, also while a
                        // modal dialog runs its own message loop, so it can answer dialogs opened
                        // inside body. A dialog that opens with no answer left stays open, and the
                        // Join below then fails.
                        timer.Tick += (s, e) =>
                        {
                            // The first visible open form other than the editor counts as the
                            // dialog to answer.
                            var dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != fm && f.Visible);
                            if (dlg != null && queue.Count > 0)
                                queue.Dequeue()(dlg);
                        };
                        timer.Start();
                        // A failed load skips PopulateCategories and leaves the tree empty, as
                        // MalformedFile_IsReportedAndLeavesTheTreeEmpty checks.
                        if (fm.LoadXMLSettings(file))
                            fm.PopulateCategories();
                        fm.Show();
                        // DoEvents handles the messages pending from Show before the body starts
                        // clicking.
                        Application.DoEvents();
                        body(fm);
                    }
                }
                catch (Exception e) { error = e; }
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment for its controls and dialogs, and
            // IsBackground keeps a hung editor thread from holding the test process open.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "editor hung on a dialog");
            // The file is deleted before an editor error is rethrown, so a test that fails inside
            // the body leaves no temporary file.
            File.Delete(file);
            if (error != null) throw new Exception("editor failed", error);
            // An answer left over means an expected dialog never opened.
            Assert.Empty(queue);
        }

        [Fact]
        public void Load_ShowsCategoriesAndSettings()
        {
            Run(Sample, fm =>
            {
                var tree = Field<TreeView>(fm, "treeNodes");
                // Common path prefixes share nodes, so two categories give five nodes.
                Assert.Equal(new[] { "Software", "Melretra Technologies, Inc.", "CDR", "Data", "Directories" },
                    Flatten(tree.Nodes).Select(n => n.Text));
                Select(fm, Cdr + @"\Data");
                Assert.Equal(new[] { "Library|string|CDRDataDB" }, Rows(fm));
            });
        }

        [Fact]
        public void Settings_InsertModifyDelete_AreSavedToTheFile()
        {
            Run(Sample, fm =>
            {
                Select(fm, Cdr + @"\Data");
                // Insert opens the edit dialog, answered by the first Edit, and the new setting is
                // in the file without any save command.
                Click(fm, "menuEditInsert");
                Assert.Equal("30", Setting(Cdr + @"\Data", "new setting").GetAttribute("value"));

                var list = Field<ListView>(fm, "listSettings");
                list.Items.Cast<ListViewItem>().Single(i => i.Text == "Library").Selected = true;
                // Modify with a new name replaces the setting: the old name is gone from the file
                // and the new one carries the new type.
                Click(fm, "menuEditModify");
                Assert.Null(Setting(Cdr + @"\Data", "Library"));
                Assert.Equal("int", Setting(Cdr + @"\Data", "Lib").GetAttribute("type"));
                Assert.Contains("Lib|int|7", Rows(fm));

                // Clearing first makes the renamed row the only selected item when delete runs;
                // the delete's confirmation takes the final Yes.
                list.SelectedItems.Clear();
                list.Items.Cast<ListViewItem>().Single(i => i.Text == "Lib").Selected = true;
                Click(fm, "menuEditDelete");
                Assert.Null(Setting(Cdr + @"\Data", "Lib"));
                Assert.Equal(new[] { "new setting|string|30" }, Rows(fm));
            }, Edit("new setting", "string", "30"), Edit("Lib", "int", "7"), Yes);
        }

        [Fact]
        public void Keys_NewAndDelete_AreSavedToTheFile()
        {
            Run(Sample, fm =>
            {
                // New key adds a category under the selected node's path, named by the text typed
                // into the input dialog.
                Select(fm, Cdr);
                Click(fm, "menuEditNewKey");
                Assert.Equal(Cdr + @"\VIDEO", Categories().Last());
                // The second input dialog is cancelled, so the count stays at the sample's two
                // categories plus VIDEO.
                Click(fm, "menuEditNewKey");
                Assert.Equal(3, Categories().Length);

                // The categories lie two levels below the key, under a node that is only a path prefix.
                Select(fm, "Software");
                // Deleting the top node removes every category whose path lies under it, so the
                // file ends with none and the tree is cleared.
                Click(fm, "menuEditDeleteKey");
                Assert.Empty(Categories());
                Assert.Empty(Field<TreeView>(fm, "treeNodes").Nodes);
            }, Input("VIDEO"), Input("Cancelled", false), Yes);
        }

        [Fact]
        public void AddDefaults_WritesTheBaselineSettings()
        {
            Run(Sample, fm =>
            {
                // No node is selected first, and the single Yes answers the confirmation before
                // the defaults are written.
                Click(fm, "menuEditAddDefault");
                Assert.Equal("vidwdm.dll", Setting(Cdr + @"\VIDEO", "Driver").GetAttribute("value"));
                Assert.Equal("CDRDataDB", Setting(Cdr + @"\Data", "Library").GetAttribute("value"));
                Assert.NotNull(Setting(@"Software\Melretra Technologies, Inc.\CDRDataDB\Database", "DSN"));
                // The sample's value here was v, so the defaults overwrite values that already
                // exist.
                Assert.EndsWith("ViewSets", Setting(Cdr + @"\Directories", "Viewsets").GetAttribute("value"));
                // The null-conditional call turns a missing setting into null, so the comparison
                // shows which of the five is absent instead of throwing.
                Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Enumerable.Range(1, 5).Select(i => Setting(Cdr + @"\Modules", i.ToString())?.GetAttribute("name")));
                Assert.Contains(Flatten(Field<TreeView>(fm, "treeNodes").Nodes), n => n.FullPath == Cdr + @"\Modules");
            }, Yes);
        }

        [Fact]
        public void FailedReloadOrSave_LeavesTheFileAsItIs()
        {
            // Truncated XML that cannot be parsed.
            const string broken = "<CDRSettings><category name=\"A\">";
            Run(Sample, fm =>
            {
                Select(fm, Cdr + @"\Data");
                Field<ListView>(fm, "listSettings").Items[0].Selected = true;
                // The file is broken under the open editor, and each following command fails on it
                // without changing it. The answers are taken in turn: Yes and Ok for the delete,
                // Yes and Ok for the key delete, then one Ok for each of the two saves.
                File.WriteAllText(file, broken);
                Click(fm, "menuEditDelete");
                Click(fm, "menuEditDeleteKey");
                Click(fm, "menuFileSaveFormatted");
                Assert.Equal(broken, File.ReadAllText(file));
                Select(fm, Cdr + @"\Directories");
                Assert.Empty(Rows(fm));

                // A save that fails, here on a file another program holds open, is reported and frees the file lock.
                File.WriteAllText(file, Sample);
                // FileShare.Read lets others open the file only for reading, so the editor's save
                // fails while this stream is open.
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    Click(fm, "menuFileSaveFormatted");
                Assert.True(FileLockIsFree(fm));
            }, Yes, Ok, Yes, Ok, Ok, Ok);
        }

        [Fact]
        public void MalformedFile_IsReportedAndLeavesTheTreeEmpty()
        {
            // Loading this text fails at start-up, and the single Ok answers the dialog that
            // follows.
            Run("<CDRSettings><category name=\"A\">", fm =>
            {
                Assert.Empty(Field<TreeView>(fm, "treeNodes").Nodes);
                Assert.Equal("<CDRSettings><category name=\"A\">", File.ReadAllText(file));
                // the file lock is free again for other threads and processes
                Assert.True(FileLockIsFree(fm));
            }, Ok);
        }
    }
}

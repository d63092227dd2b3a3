/*
 * Drives the ReplaceTemplate form through each job a user performs: starting it through
 * Program.Main, adding, dropping and removing files and templates, and running the replacement on
 * drawings and parts. Input files are records in the CAD library's line format, built with Sheet,
 * Part and Template below. Results are checked in the files written back, in the grid rows as name
 * and state text, in the template list, and in the texts the form showed. DialogResult values
 * passed to a step are the replies to the questions the form asks during that step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using SolidWorks.Interop.sldworks;
using Xunit;
using Settings = ReplaceDrawingTemplate.Properties.Settings;

/// <summary>One test a job of the tool, through the form as the program starts it.</summary>
public class JobTests
{
    [Fact]
    public void Start_ConnectsSetsTheIconAndListsTheFilesOfTheCommandLine()
    {
        // Program is internal and Main is private, so Main is found by reflection and the form
        // starts exactly as the program starts it.
        var main = typeof(ReplaceTemplate).Assembly.GetType("ReplaceDrawingTemplate.Program")
            .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        ReplaceTemplate form = null;
        string[] rows = null;
        // Application.Run blocks until the form closes, so a 50 ms timer started before Main reads
        // the running form's grid and then closes the form, which lets Main return.
        using (var timer = new Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                form = Application.OpenForms.OfType<ReplaceTemplate>().Single();
                rows = ((DataGridView)Ui.Field(form, "dataGridView")).Rows.Cast<DataGridViewRow>()
                    .Select(r => r.Cells[0].FormattedValue + ":" + r.Cells[1].FormattedValue).ToArray();
                form.Close();
            };
            timer.Start();
            main.Invoke(null, new object[] { new[] { "/tmp/drawings/a.SLDDRW" } });
        }
        // The command-line file is expected as the only row, its name shown with the extension's
        // case unchanged and its state 未处理.
        Assert.Equal(new[] { "a.SLDDRW:未处理" }, rows);
        // After start, the form is expected to hold a swApp, that is, to have connected to the CAD
        // application.
        Assert.NotNull(Ui.Field(form, "swApp"));
        // A fresh Form carries the default icon, so a different icon shows that the form set its
        // own.
        Assert.NotSame(new Form().Icon, form.Icon);
    }

    [Fact]
    public void AddFiles_TakesDrawingsAndPartsOnce()
    {
        using (var ui = new Ui())
        {
            var drawing = ui.Write("a.SLDDRW");
            var part = ui.Write("b.sldprt");
            var other = ui.Write("c.txt");
            // c.txt is expected to be left out, and adding a.SLDDRW a second time must not give it
            // a second row.
            ui.Do(() => ui.Click("btnSelFile"), new[] { new[] { drawing, part, other } });
            ui.Do(() => ui.Click("btnSelFile"), new[] { new[] { drawing } });
            Assert.Equal(new[] { "a.SLDDRW:未处理", "b.sldprt:未处理" }, ui.Rows);
        }
    }

    [Fact]
    public void AddFolder_AddsDrawingsThenPartsOfAllSubfoldersAndSavesTheFolder()
    {
        using (var ui = new Ui())
        {
            ui.Write("sub/p1.sldprt");
            ui.Write("d1.slddrw");
            ui.Write("sub/d2.slddrw");
            ui.Write("p2.txt");
            // The folder setting is first saved empty and only then set in memory, so the Reload
            // below shows whether the form itself saved the chosen folder.
            Settings.Default.AutoCV_selpath = "";
            Settings.Default.Save();
            Settings.Default.AutoCV_selpath = ui.Dir;
            ui.Do(() => ui.Click("btnSelFolder"));
            // Both drawings, from the top folder and from sub, come first in either order, then
            // the part from sub; p2.txt is not taken.
            Assert.Equal(new[] { "d1.slddrw:未处理", "d2.slddrw:未处理" }, ui.Rows.Take(2).OrderBy(r => r));
            Assert.Equal("p1.sldprt:未处理", ui.Rows[2]);
            Settings.Default.Reload();
            Assert.Equal(ui.Dir, Settings.Default.AutoCV_selpath);
        }
    }

    [Fact]
    public void DropFiles_OnTheGridAddsThem()
    {
        using (var ui = new Ui())
        {
            // Dropping on the grid is expected to answer with the Link effect and to take a.slddrw
            // but not b.doc.
            Assert.Equal(DragDropEffects.Link, ui.Drop("dataGridView", ui.Write("a.slddrw"), ui.Write("b.doc")));
            Assert.Equal(new[] { "a.slddrw:未处理" }, ui.Rows);
        }
    }

    [Fact]
    public void RemoveFiles_TakesTheSelectedRowsByMenuOrDeleteKey()
    {
        using (var ui = new Ui())
        {
            ui.Form.AddSwFile(new[] { ui.Write("a.slddrw"), ui.Write("b.slddrw"), ui.Write("c.sldprt") });
            var grid = ui.Get<DataGridView>("dataGridView");
            grid.Rows[1].Selected = true;
            ui.Click("btnDelFile");
            Assert.Equal(new[] { "a.slddrw:未处理", "c.sldprt:未处理" }, ui.Rows);
            grid.Rows[0].Selected = true;
            ui.Raise("dataGridView", "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Assert.Equal(new[] { "c.sldprt:未处理" }, ui.Rows);
            // With no selected row left, the delete is expected only to show 请添加文件或选择文件 and keep
            // the last row.
            ui.Do(() => ui.Click("btnDelFile"));
            Assert.Equal(new[] { "请添加文件或选择文件" }, ui.Said);
            Assert.Single(ui.Rows);
        }
    }

    [Fact]
    public void ClearFiles_EmptiesTheList()
    {
        using (var ui = new Ui())
        {
            ui.Form.AddSwFile(new[] { ui.Write("a.slddrw"), ui.Write("c.sldprt") });
            ui.Click("btnClearFile");
            Assert.Empty(ui.Rows);
        }
    }

    [Fact]
    public void AddTemplates_ListsSheetFormatsOfEachSizeAndOnePartTemplate()
    {
        using (var ui = new Ui())
        {
            // A3 is a sheet format, A4 a drawing template and A2 a drawing; each is expected to
            // appear as a .slddrt.
            var a3 = ui.Write("A3.slddrt", Sheet("A3", 8, 420, 297));
            var a4 = ui.Write("A4.drwdot", Sheet("A4", 6, 297, 210));
            var a2 = ui.Write("A2.slddrw", Sheet("A2", 9, 594, 420));
            ui.Write("A2.slddrt", Sheet("kept", 9, 594, 420));
            var part1 = ui.Write("p1.prtdot", "config|默认");
            // The folder setting points at another folder beforehand, so the later check shows
            // that adding templates stores the folder of the chosen files.
            Settings.Default.AutoCV_selMFiles = Path.GetDirectoryName(ui.Write("other/A3.slddrt", Sheet("A3", 8, 420, 297)));
            ui.Do(() => ui.Click("添加模板ToolStripMenuItem"), new[] { new[] { a3, a4, a2, part1 } });
            Assert.Equal(new[] { "A3.slddrt", "A4.slddrt", "A2.slddrt", "p1.prtdot" }, ui.Templates);
            // One size per sheet format in list order (8, 6 and 9 for A3, A4 and A2); the part
            // template adds no size.
            Assert.Equal(new[] { 8, 6, 9 }, ui.Get<System.Collections.IEnumerable>("tempSheetInfos").Cast<ReplaceTemplate.OneSheetInfo>().Select(i => i.PageSize));
            // A4.slddrt is expected to be written from the template's sheet, while the A2.slddrt
            // already present keeps its "kept" record.
            Assert.Equal(new[] { Sheet("A4", 6, 297, 210) }, ui.Read("A4.slddrt"));
            Assert.Equal(new[] { Sheet("kept", 9, 594, 420) }, ui.Read("A2.slddrt"));
            Assert.Equal(ui.Dir, Settings.Default.AutoCV_selMFiles);

            // From the list's context menu: a sheet format of a size already listed is dropped on No,
            // a second part template replaces the first on Yes.
            var otherA3 = Path.Combine(ui.Dir, "other/A3.slddrt");
            var part2 = ui.Write("p2.prtdot", "config|默认");
            ui.Do(() => ui.Click("选择模板ToolStripMenuItem"), new[] { otherA3, part2 }, DialogResult.No, DialogResult.Yes);
            Assert.Equal(new[] { "A3.slddrt", "A4.slddrt", "A2.slddrt", "p2.prtdot" }, ui.Templates);
            Assert.Contains("尺寸相等!", ui.Said[0]);
            Assert.StartsWith("已选择一个零件模板！", ui.Said[1]);
        }
    }

    [Fact]
    public void DropTemplates_TakesFilesAndTheTopLevelFilesOfFolders()
    {
        using (var ui = new Ui())
        {
            ui.Write("formats/A3.slddrt", Sheet("A3", 8, 420, 297));
            ui.Write("formats/old/A4.slddrt", Sheet("A4", 6, 297, 210));
            ui.Write("formats/README");
            // Only A3.slddrt from the folder's top level is taken, not old/A4.slddrt or README;
            // dropping on the template list is expected to answer All, not Link.
            Assert.Equal(DragDropEffects.All, ui.Drop("listTemps", Path.Combine(ui.Dir, "formats"), ui.Write("p.prtdot", "config|默认")));
            Assert.Equal(new[] { "A3.slddrt", "p.prtdot" }, ui.Templates);
        }
    }

    [Fact]
    public void RemoveTemplates_ByContextMenuOrDeleteKeyKeepsSizesPaired()
    {
        using (var ui = new Ui())
        {
            ui.Drop("listTemps", ui.Write("A3.slddrt", Sheet("A3", 8, 420, 297)), ui.Write("A4.slddrt", Sheet("A4", 6, 297, 210)),
                ui.Write("p.prtdot", "config|默认"));
            var list = ui.Get<ListBox>("listTemps");
            var menu = ui.Get<ContextMenuStrip>("contextMenuStrip3");
            var first = list.GetItemRectangle(0);
            // A right-click on the first item is expected to open contextMenuStrip3 and select
            // that item, which the menu's delete then removes.
            ui.Raise("listTemps", "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, first.X + 2, first.Y + 2, 0));
            Assert.True(menu.Visible);
            menu.Close();
            ui.Click("删除模板ToolStripMenuItem");
            Assert.Equal(new[] { "A4.slddrt", "p.prtdot" }, ui.Templates);
            list.SelectedIndex = 0;
            ui.Raise("listTemps", "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Assert.Equal(new[] { "p.prtdot" }, ui.Templates);
            // With both formats gone the size list is empty, while p.prtdot stays because a part
            // template has no size entry.
            Assert.Empty(ui.Get<System.Collections.IList>("tempSheetInfos"));
        }
    }

    [Fact]
    public void ClearTemplates_EmptiesListAndSizes()
    {
        using (var ui = new Ui())
        {
            ui.Drop("listTemps", ui.Write("A3.slddrt", Sheet("A3", 8, 420, 297)));
            ui.Click("清空模板ToolStripMenuItem");
            Assert.Empty(ui.Templates);
            Assert.Empty(ui.Get<System.Collections.IList>("tempSheetInfos"));
        }
    }

    [Fact]
    public void Start_ChecksFilesAndTemplatesAndStopsOnCancel()
    {
        using (var ui = new Ui())
        {
            // With no files the form is expected to say 请添加要处理的文件！, and after a file is added but
            // before any template, 没有可供替换的模板！.
            ui.Start();
            var drawing = ui.Write("d.slddrw", Sheet("S1", 8, 420, 297));
            ui.Form.AddSwFile(new[] { drawing });
            ui.Start();
            ui.Drop("listTemps", ui.Write("A3.slddrt", Sheet("A3", 8, 420, 297)));
            // Cancel on the third text, which starts with 替换零件模板会导致, must leave the drawing's
            // record and its 未处理 state untouched.
            ui.Start(DialogResult.Cancel);
            Assert.Equal(new[] { "请添加要处理的文件！", "没有可供替换的模板！" }, ui.Said.Take(2));
            Assert.StartsWith("替换零件模板会导致", ui.Said[2]);
            Assert.Equal(new[] { Sheet("S1", 8, 420, 297) }, File.ReadAllLines(drawing));
            Assert.Equal(new[] { "d.slddrw:未处理" }, ui.Rows);
        }
    }

    [Fact]
    public void Start_GivesEachDrawingSheetTheFormatOfItsSize()
    {
        using (var ui = new Ui())
        {
            var a3 = ui.Write("A3.slddrt", Sheet("A3", 8, 420, 297));
            var a4 = ui.Write("A4.slddrt", Sheet("A4", 6, 297, 210));
            ui.Drop("listTemps", a3, a4);
            // d.slddrw has S1 of size 8 at scale 2 and S2 with code 12 at 300 by 205; e.slddrw has
            // one sheet of size 9, for which no format is listed.
            ui.Form.AddSwFile(new[] { ui.Write("d.slddrw", Sheet("S1", 8, 420, 297, 2), Sheet("S2", 12, 300, 205)),
                ui.Write("e.slddrw", Sheet("S1", 9, 594, 420)) });
            ui.Start(DialogResult.OK, DialogResult.Yes, DialogResult.Yes);
            // S1 gets A3 and keeps scale 2; S2's 300 by 205 counts as size 6, so it gets A4, with
            // code 6 and scale 1 written and its 300 by 205 kept.
            Assert.Equal(new[] { Sheet("S1", 8, 420, 297, 2, a3), Sheet("S2", 6, 300, 205, 1, a4) }, ui.Read("d.slddrw"));
            // e.slddrw fails because no listed format has size 9, and its file name appears in the
            // failure text.
            Assert.Equal(new[] { "d.slddrw:成功", "e.slddrw:失败" }, ui.Rows);
            var failure = "文件【" + Path.Combine(ui.Dir, "e.slddrw") + "】没有适合尺寸的模板用来替换！\r\n";
            Assert.Equal(failure, ui.Said.Last());

            // Started again, only the failed drawing is tried: no question to save d.slddrw.
            ui.Said.Clear();
            ui.Start(DialogResult.OK);
            // Two texts this time, the last of them the same failure text.
            Assert.Equal(2, ui.Said.Count);
            Assert.Equal(failure, ui.Said.Last());
        }
    }

    [Fact]
    public void Start_RebuildsEachPartFromTheFirstPartTemplateAndKeepsABackup()
    {
        using (var ui = new Ui())
        {
            // A second part template while one is listed brings a question; No keeps p1.prtdot.
            ui.Do(() => ui.Drop("listTemps", ui.Write("p1.prtdot", Template), ui.Write("p2.prtdot", "config|其他")), DialogResult.No);
            var part = ui.Write("x.sldprt", Part);
            // A sheet record with no config record cannot be opened as a part, so y.sldprt is
            // expected to fail to open.
            var broken = ui.Write("y.sldprt", Sheet("S1", 8, 420, 297));
            ui.Form.AddSwFile(new[] { part, broken });
            ui.Start(DialogResult.OK);
            // x.sldprt is rebuilt on p1: its config, the template's 公司, 材料 with the part's value 钢
            // instead of 模板材料, the part's 重量 under 默认, its Extrusion, and a Stock feature x;
            // BrokenDerivedPartFolder is not carried over.
            Assert.Equal(new[]
            {
                "config|默认", "property||材料|30|钢", "property||公司|30|某公司", "property|默认|重量|30|1.5",
                "feature|Extrusion|凸台", "feature|Stock|x"
            }, File.ReadAllLines(part));
            // The first backup, suffix .old0, holds the part's records as they were before the
            // rebuild.
            Assert.Equal(Part, File.ReadAllLines(part + ".old0"));
            Assert.Equal(new[] { "x.sldprt", "x.sldprt.old0", "y.sldprt" }, Directory.GetFiles(ui.Dir, "?.sldprt*").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "x.sldprt:成功", "y.sldprt:失败" }, ui.Rows);
            // The failure text names the full path of the part that did not open.
            Assert.Equal("文件【" + broken + "】没有打开成功！\r\n", ui.Said.Last());
        }
    }

    [Fact]
    public void Help_OpensTheShippedPdfOrShowsWhyNot()
    {
        // The test needs at least one .pdf under the application base, and the form is expected to
        // open the first one found.
        var pdfs = Directory.GetFiles(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "*.pdf", SearchOption.AllDirectories);
        Assert.NotEmpty(pdfs);
        using (var ui = new Ui())
        {
            // A desktop opener of the test's own records what it is handed.
            var opened = Path.Combine(ui.Dir, "opened");
            File.WriteAllText(ui.Write("bin/xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            // The script only runs through PATH once it is executable.
            Process.Start("chmod", "+x " + Path.Combine(ui.Dir, "bin/xdg-open")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // Put ahead of PATH so this opener is found before any other; finally restores PATH
            // even if the click throws.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(ui.Dir, "bin") + ":" + path);
            try
            {
                ui.Do(() => ui.Click("btnPDF_Click"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The opener runs in its own process, so the file is awaited for up to 40 × 50 ms,
            // that is 2 s.
            for (var i = 0; i < 40 && !File.Exists(opened); i++)
            {
                Thread.Sleep(50);
            }
            // Mono 6.8 as packaged here refuses to hand the file on ("Access denied"); the form
            // then shows that in its box.
            Assert.True(File.Exists(opened) ? File.ReadAllText(opened).Trim() == pdfs[0] : ui.Said.Count == 1);
        }
    }

    /// <summary>
    /// Fields follow the sheet record order, with templateIn 0, second scale 1 and first angle 1;
    /// Sheet("A3", 8, 420, 297) gives sheet|A3|8|0|1|1|1|420|297| with an empty format.
    /// </summary>
    internal static string Sheet(string name, int size, int width, int height, int scale = 1, string format = "")
    {
        return "sheet|" + name + "|" + size + "|0|" + scale + "|1|1|" + width + "|" + height + "|" + format;
    }

    /// <summary>
    /// One configuration, one own property and one configuration property, with a
    /// BrokenDerivedPartFolder feature ahead of the Extrusion.
    /// </summary>
    internal static readonly string[] Part =
    {
        "config|默认", "property||材料|30|钢", "property|默认|重量|30|1.5",
        "feature|BrokenDerivedPartFolder|外部参考", "feature|Extrusion|凸台"
    };

    /// <summary>
    /// Same single configuration name as Part, with a 材料 property that Part also has, so its value
    /// shows which of the two values wins.
    /// </summary>
    internal static readonly string[] Template = { "config|默认", "property||材料|30|模板材料", "property||公司|30|某公司" };
}

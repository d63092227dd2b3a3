/*
 * Checks the rules the form's jobs rest on, one rule per test: the size code a sheet counts as,
 * scaling to the first format when equal sizes are not required, refusal of files and templates of
 * the other kind, backup numbering, skipping of parts with several configurations, and rebuilding
 * parts with property copying off.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>The rules the jobs rest on: sizes, scaling, pairing, backups and the part options.</summary>
public class RuleTests
{
    [Theory]
    [InlineData(12, 1189, 841, 11)]
    [InlineData(12, 1189, 300, 12)]
    [InlineData(12, 841, 594, 10)]
    [InlineData(12, 594, 420, 9)]
    [InlineData(12, 430, 290, 8)]
    [InlineData(12, 300, 205, 6)]
    [InlineData(12, 210, 297, 7)]
    [InlineData(8, 841, 594, 8)]
    public void OneSheetInfo_CountsOnlyCustomSizesNearA0ToA4AsThose(int code, double width, double height, int expected)
    {
        // The array follows the sheet property order of code, templateIn, two scales, first angle,
        // width and height; code 12 at 430 by 290 is expected to count as 8, while 1189 by 300
        // stays 12 and code 8 stays 8 even at 841 by 594.
        Assert.Equal(expected, new ReplaceTemplate.OneSheetInfo("s", new double[] { code, 0, 1, 1, 1, width, height }).PageSize);
    }

    [Fact]
    public void Start_WithoutEqualSizesGivesEverySheetTheFirstFormatScaledToIt()
    {
        using (var ui = new Ui())
        {
            var a3 = ui.Write("A3.slddrt", JobTests.Sheet("A3", 8, 420, 297));
            ui.Drop("listTemps", a3);
            ui.Form.AddSwFile(new[] { ui.Write("d.slddrw", JobTests.Sheet("S1", 12, 841, 594)) });
            ui.Get<CheckBox>("chbSameSize").Checked = false;
            ui.Get<CheckBox>("chbCheckOK").Checked = false;
            ui.Start(DialogResult.OK);
            // With both boxes off, the 841 by 594 sheet, counted as 10, takes the only format A3:
            // width and height become 420 by 297 and scale 0.5, while code 10 is kept.
            Assert.Equal(new[] { "sheet|S1|10|0|0.5|1|1|420|297|" + a3 }, ui.Read("d.slddrw"));
            Assert.Equal("替换成功", ui.Said.Last());
        }
    }

    [Theory]
    [InlineData("p.sldprt", "A3.slddrt", "已选择替换零件文件！")]
    [InlineData("d.slddrw", "p.prtdot", "已选择替换图纸文件!")]
    [InlineData("d.slddrw", "A3.slddrt p.prtdot", "已选择零件模板!")]
    [InlineData("p.sldprt", "p.prtdot A3.slddrt", "已选择图纸模板!")]
    public void Start_RefusesFilesAndTemplatesThatDoNotPair(string file, string templates, string refusal)
    {
        using (var ui = new Ui())
        {
            ui.Form.AddSwFile(new[] { ui.Write(file) });
            foreach (var template in templates.Split(' '))
            {
                // A .prtdot gets a config record so it opens as a part; any other template gets an
                // A3 sheet record.
                ui.Drop("listTemps", ui.Write(template, template.EndsWith(".prtdot") ? "config|默认" : JobTests.Sheet("A3", 8, 420, 297)));
            }
            ui.Start();
            Assert.StartsWith(refusal, ui.Said.Single());
        }
    }

    [Fact]
    public void Start_NumbersTheBackupOnePastTheHighestBackup()
    {
        using (var ui = new Ui())
        {
            ui.Drop("listTemps", ui.Write("p.prtdot", JobTests.Template));
            var part = ui.Write("x.sldprt", JobTests.Part);
            ui.Write("x.sldprt.old0");
            ui.Write("x.sldprt.old3");
            ui.Write("x.sldprt.old12");
            ui.Form.AddSwFile(new[] { part });
            ui.Start(DialogResult.OK);
            // Existing backups 0, 3 and 12 lead to .old13, one past the highest suffix rather than
            // the count of backups, and .old12 keeps its empty content.
            Assert.Equal(JobTests.Part, File.ReadAllLines(part + ".old13"));
            Assert.Empty(File.ReadAllLines(part + ".old12"));
        }
    }

    [Fact]
    public void Start_SkipsMultiConfigurationParts()
    {
        using (var ui = new Ui())
        {
            ui.Drop("listTemps", ui.Write("p.prtdot", JobTests.Template));
            var records = new[] { "config|默认", "config|长" };
            var part = ui.Write("x.sldprt", records);
            ui.Form.AddSwFile(new[] { part });
            ui.Start(DialogResult.OK);
            // A part with two configurations is expected to stay as written, with no backup and
            // its state still 未处理.
            Assert.Equal(records, File.ReadAllLines(part));
            Assert.Single(Directory.GetFiles(ui.Dir, "x.*"));
            Assert.Equal(new[] { "x.sldprt:未处理" }, ui.Rows);
        }
    }

    [Fact]
    public void Start_CopiesNoPropertiesWithTheCopyOptionsOff()
    {
        using (var ui = new Ui())
        {
            ui.Drop("listTemps", ui.Write("p.prtdot", JobTests.Template));
            var part = ui.Write("x.sldprt", JobTests.Part);
            ui.Form.AddSwFile(new[] { part });
            ui.Get<CheckBox>("chbCpyCus").Checked = false;
            ui.Get<CheckBox>("chbCpyConf").Checked = false;
            ui.Start(DialogResult.OK);
            // With both copy boxes off, only the template's records plus the part's Extrusion and
            // a Stock x remain, so the part's 钢 and 重量 are not copied.
            Assert.Equal(JobTests.Template.Concat(new[] { "feature|Extrusion|凸台", "feature|Stock|x" }), File.ReadAllLines(part));
        }
    }
}

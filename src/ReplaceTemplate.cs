/*
 * Batch-replaces the sheet formats of SolidWorks drawings and rebuilds parts on a new part
 * template, from a WinForms form driven by the SolidWorks connection in swApp. Files to process
 * collect in _listSwFile, which is shown in the grid. Templates collect in listTemps. For each
 * drawing template, listTemps holds a .slddrt path and tempSheetInfos holds the matching sheet
 * properties. btnOK_Click validates both lists with judgeFileAndTemp, then works through every
 * file not yet marked Success. Drawings get each sheet set up again with a template chosen by
 * getConfigTemplate. Parts have their properties captured by AddOnePartProperty, are inserted into
 * a document made from the first part template, have those properties written back by
 * GetNewProperty, and are swapped on disk with a numbered .old backup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Md.Plugin;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using CheckEnvironment;

using MD_SW_ConnectSW;
using ReplaceDrawingTemplate.Models;
using Properties = ReplaceDrawingTemplate.Properties;

internal class ReplaceTemplate : Form
{
    /// <summary>
    /// One file-level custom property read from a part: its path, its name, the type code from
    /// GetType2, the raw value and the resolved value. Only Name, Type and Value are written back
    /// by GetNewProperty.
    /// </summary>
    internal struct CustomProperty
    {
        internal string Path { get; set; }
        internal string Name { get; set; }
        internal int Type { get; set; }
        internal string Value { get; set; }
        internal string ResolveVal { get; set; }
    }

    /// <summary>
    /// Same shape as CustomProperty, but filled from the active configuration's property manager
    /// rather than the file-level one.
    /// </summary>
    internal struct ConfSpecifyProperty
    {
        internal string Path { get; set; }
        internal string Name { get; set; }
        internal int Type { get; set; }
        internal string Value { get; set; }
        internal string ResolveVal { get; set; }
    }

    private System.ComponentModel.IContainer components;
    private Button btnOK;
    private GroupBox groupBox2;
    private CheckBox chbSameSize;
    private ListBox listTemps;
    private CheckBox chbCheckOK;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem btnSelFile;
    private ToolStripMenuItem btnDelFile;
    private ToolStripMenuItem btnClearFile;
    private ToolStripMenuItem btnSelFolder;
    private GroupBox groupBox3;
    private GroupBox groupBox4;
    private CheckBox checkBox1;
    private CheckBox chbSkipCofPrt;
    private CheckBox chbCpyConf;
    private CheckBox chbCpyCus;
    private ContextMenuStrip contextMenuStrip3;
    private ToolStripMenuItem 选择模板ToolStripMenuItem;
    private ToolStripMenuItem 删除模板ToolStripMenuItem;
    private ToolStripMenuItem 清空模板ToolStripMenuItem;
    private ToolStripMenuItem toolStripMenuItem1;
    private ToolStripMenuItem btnPDF_Click;
    private ToolStripMenuItem 添加模板ToolStripMenuItem;
    private DataGridView dataGridView;
    private DataGridViewTextBoxColumn FullName;
    private DataGridViewTextBoxColumn State;

    /// <summary>
    /// Files to process. This list is the grid's DataSource, so grid row indexes equal list
    /// indexes, and btnDelFile_Click relies on that to map selected rows back to entries.
    /// </summary>
    private readonly List<SwFile> _listSwFile = new List<SwFile>();
    /// <summary>
    /// Assigned in ReplaceTemplate_Load. Every open, close and new-document call goes through it,
    /// so templates and files can only be processed after the form has loaded.
    /// </summary>
    private SldWorks swApp;
    /// <summary>
    /// One entry for each .slddrt item in listTemps, holding that template's sheet properties. An
    /// entry is matched to its list item by fileName equal to the item text. AddOneDrwTemplate,
    /// btnDelTemps_Click and btnClearTemps_Click keep the two collections in step.
    /// </summary>
    private List<OneSheetInfo> tempSheetInfos = new List<OneSheetInfo>();
    /// <summary>
    /// Shared state between AddOnePartProperty, which appends a part's properties here, and
    /// GetNewProperty, which copies them into the new part and then clears the list, so the two
    /// must run as a pair for each part.
    /// </summary>
    private List<CustomProperty> G_list_CusPrty = new List<CustomProperty>();
    private List<ConfSpecifyProperty> G_list_ConfSpecifyPrty = new List<ConfSpecifyProperty>();

    /// <summary>
    /// Column generation is off, so only the two designer columns show, bound to the Name and State
    /// properties of each file entry.
    /// </summary>
    internal ReplaceTemplate()
    {
        InitializeComponent();
        dataGridView.AutoGenerateColumns = false;
        dataGridView.AllowUserToResizeRows = false;
        dataGridView.AllowUserToAddRows = false;
    }

    /// <summary>
    /// If CheckData fails, Application.Exit only requests shutdown; the rest of this handler, such
    /// as setting the icon, still runs.
    /// </summary>
    private void ReplaceTemplate_Load(object sender, EventArgs e)
    {
        var check = new CheckMethod();
        swApp = ConnectSW.iSwApp;
        if (!check.CheckData())
        {
            Application.Exit();
        }

        Icon = Properties.Resources.mdico;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void btnSelFile_Click(object sender, EventArgs e)
    {
        // Returns null when the dialog is cancelled, in which case nothing is added.
        var fileList = FilesSelectionBox("图纸文件(*.slddrw)|*.slddrw|零件文件(*.sldprt)|*.sldprt|All files (*.*)|*.sld*");
        if (fileList != null)
        {
            AddSwFile(fileList);
        }
    }

    /// <summary>
    /// Keeps only .slddrw and .sldprt paths, matching the extension case-insensitively. A path is
    /// skipped when an entry already has a FullName with exactly the same string, so the same file
    /// added twice from two dialogs is listed once. The grid is rebound once after the whole batch.
    /// </summary>
    public void AddSwFile(string[] filenames)
    {
        var exList = new[] { ".slddrw", ".sldprt" };

        foreach (var filename in filenames)
        {
            if (exList.Contains(Path.GetExtension(filename).ToLower()))
            {
                if (_listSwFile.Find(file => file.FullName == filename) == null)
                {
                    var swFile = new SwFile(filename);
                    _listSwFile.Add(swFile);
                }
            }
        }
        DgvBinding();
    }


    /// <summary>
    /// Multi-select open dialog. Returns every chosen path, or null when the user cancels.
    /// </summary>
    public static string[] FilesSelectionBox(string fileType)
    {
        var ofd = new OpenFileDialog { Multiselect = true, Title = "请选择文件", Filter = fileType };
        if (ofd.ShowDialog() == DialogResult.OK)
        {
            return ofd.FileNames;
        }
        return null;
    }

    /// <summary>
    /// Starts the folder dialog at the last folder saved in settings; any error while reading that
    /// setting is swallowed and the dialog opens at its default.
    /// </summary>
    private void btnSelFolder_Click(object sender, EventArgs e)
    {
        var dialog = new FolderBrowserDialog();
        dialog.Description = StringOperate.Big5Convert("请选择要转换的文件夹！");
        try
        {
            var selpath = Properties.Settings.Default.AutoCV_selpath;
            if (selpath.Length > 0)
            {
                dialog.SelectedPath = selpath;
            }
        }
        catch { }

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            var pattern = "*.slddrw";
            var pattern1 = "*.sldprt";

            var direName = dialog.SelectedPath;

            // Drawings and parts are gathered from the folder and all its subfolders in two
            // passes. Each AddSwFile call rebinds the grid, and the duplicate check stops files
            // added earlier from being listed twice.
            var path = Directory.GetFiles(direName, pattern, SearchOption.AllDirectories);
            AddSwFile(path);

            var path1 = Directory.GetFiles(direName, pattern1, SearchOption.AllDirectories);
            AddSwFile(path1);

            // The folder is remembered only after a successful pick, so a cancelled dialog leaves
            // the saved folder unchanged.
            Properties.Settings.Default.AutoCV_selpath = dialog.SelectedPath;
            Properties.Settings.Default.Save();
        }
    }

    /// <summary>
    /// Unlike AddSwFile, this adds the path with no extension filter and no duplicate check.
    /// </summary>
    public void FileString(string fileName)
    {
        var swFile = new SwFile(fileName);
        _listSwFile.Add(swFile);
        DgvBinding();
    }

    private void btnDelFile_Click(object sender, EventArgs e)
    {
        // With nothing selected, only the prompt appears and the list is left unchanged.
        var countList = dataGridView.SelectedRows.Count;
        if (countList <= 0)
        {
            MessageBox.Show("请添加文件或选择文件", "提示", MessageBoxButtons.OK, MessageBoxIcon.Question);
        }
        if (countList > 0)
        {
            // Selected entries are gathered first and removed afterwards, because removing by row
            // index inside the loop would shift the indexes of the rows still to visit.
            var listFiles = new List<SwFile>();
            foreach (DataGridViewRow r in dataGridView.SelectedRows)
            {
                listFiles.Add(_listSwFile[r.Index]);
            }

            foreach (var f in listFiles)
            {
                _listSwFile.Remove(f);
            }
            DgvBinding();
        }
    }

    /// <summary>
    /// The DataSource is set to null before the same list is assigned again. A plain List raises no
    /// change events, so reassigning the same instance alone would leave the rows stale.
    /// </summary>
    public void DgvBinding()
    {
        dataGridView.DataSource = null;
        dataGridView.DataSource = _listSwFile;
        dataGridView.ClearSelection();
    }

    private void dataGridView_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
        {
            // Reuses the delete-button logic, which reads the grid's own selection, so the null
            // sender and args are not used.
            btnDelFile_Click(null, null);
        }
    }

    private void btnClearFile_Click(object sender, EventArgs e)
    {
        // Empties the shared list in place and rebinds the grid, so the grid shows no rows.
        _listSwFile.Clear();
        dataGridView.DataSource = null;
        dataGridView.DataSource = _listSwFile;
    }

    /// <summary>
    /// Each chosen file is routed through judgeTemps. The folder of the first chosen file,
    /// everything before its last backslash, is saved as the next starting folder.
    /// </summary>
    private void btnSelNewPath_Click(object sender, EventArgs e)
    {
        var ofDialog = new OpenFileDialog();
        ofDialog.Multiselect = true;
        ofDialog.Title = "请选择工程图/零件模板文件".Big5Convert();
        ofDialog.Filter = "图纸模板(*.slddrt)|*.slddrt|图纸模板(*.drwdot)|*.drwdot|零件模板(*.prtdot)|*.prtdot|All files (*.*)|*.*";
        try
        {
            ofDialog.InitialDirectory = Properties.Settings.Default.AutoCV_selMFiles;
        }
        catch { }
        if (ofDialog.ShowDialog() == DialogResult.OK)
        {
            btnOK.Enabled = true;
            foreach (var tem in ofDialog.FileNames)
            {
                judgeTemps(tem);
            }
            Properties.Settings.Default.AutoCV_selMFiles = ofDialog.FileName.Remove(ofDialog.FileName.LastIndexOf('\\'));
            Properties.Settings.Default.Save();
        }
    }

    /// <summary>
    /// Sorts a template path into listTemps by extension. A .prtdot always ends up in the list: if
    /// one is already present, the user is asked whether to drop the old one. Any other extension
    /// is handed to AddOneDrwTemplate, which converts the file, checks its size and filters it.
    /// </summary>
    private void judgeTemps(string s)
    {
        var extension = Path.GetExtension(s).ToLower();

        if (extension == ".prtdot")
        {
            if (listTemps.Items.Count == 0)
            {
                listTemps.Items.Add(s);
            }
            else
            {
                var n = listTemps.Items.Count;
                var isOld = false;
                // Stops at the first existing .prtdot. Yes removes it and appends the new one; No
                // appends the new one next to it. When the scan reaches the last item without
                // finding one, the new template is simply appended. After a Yes the count is
                // unchanged, since one item is removed and one added.
                for (var k = 0; k < n; k++)
                {
                    var ext = ((string)listTemps.Items[k]).Substring(((string)listTemps.Items[k]).LastIndexOf('.')).ToLower();
                    if (ext == ".prtdot" && !isOld)
                    {
                        isOld = true;
                        if (MessageBox.Show("已选择一个零件模板！" + Environment.NewLine + Environment.NewLine
                                            + "当列表存在两个零件模板时，只会替换列表中第一个零件模板！"
                                            + Environment.NewLine + Environment.NewLine + "是否替换当前列表中零件模板？", "提示",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.No)
                        {
                            listTemps.Items.Remove(listTemps.Items[k]);
                            listTemps.Items.Add(s);
                        }
                        else
                        {
                            listTemps.Items.Add(s);
                        }
                    }
                    if (k == n - 1 && ext != ".prtdot" && !isOld)
                    {
                        listTemps.Items.Add(s);
                    }
                }
            }
        }
        else
        {
            if (listTemps.Items.Count == 0)
            {
                AddOneDrwTemplate(s);
            }
            else
            {
                var n = listTemps.Items.Count;
                // The new template is added as soon as any drawing template is found. It is also
                // added when the last item is a .prtdot, which covers a list holding only part
                // templates.
                for (var k = 0; k < n; k++)
                {
                    var item = (string)listTemps.Items[k];
                    var ext = item.Substring(item.LastIndexOf('.')).ToLower();
                    if (ext == ".slddrt" || ext == ".drwdot" || ext == "slddrw")
                    {
                        AddOneDrwTemplate(s);
                        return;
                    }
                    if (k == n - 1 && ext == ".prtdot")
                    {
                        AddOneDrwTemplate(s);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns a template candidate into a .slddrt entry in listTemps, with its sheet properties in
    /// tempSheetInfos. Paths with no dot, or with an extension other than the four accepted, are
    /// ignored without opening anything.
    /// </summary>
    private void AddOneDrwTemplate(string fullName)
    {
        if (fullName.IndexOf(".") == -1)
        {
            return;
        }
        var fileType = fullName.Substring(fullName.LastIndexOf('.')).ToLower();
        if (fileType != ".slddrt" && fileType != ".drwdot" && fileType != ".slddrw" && fileType != ".prtdot")
        {
            return;
        }

        // Every candidate is opened as a drawing, including .prtdot, because only the current
        // sheet's properties and format are needed. The document is closed again on every path.
        var swModelDoc = (ModelDoc2)swApp.OpenDoc(fullName, (int)swDocumentTypes_e.swDocDRAWING);
        if (swModelDoc == null)
        {
            return;
        }
        // Only the current sheet is read. Its GetProperties array is laid out as OneSheetInfo's
        // constructor expects.
        var swSheet = (Sheet)((DrawingDoc)swModelDoc).GetCurrentSheet();

        var size = (double[])swSheet.GetProperties();

        //判断图幅是否存在相同的
        if (tempSheetInfos.Count != 0)
        {
            for (var i = 0; i < tempSheetInfos.Count; i++)
            {
                var psize = tempSheetInfos[i].PageSize;
                if (size[0] == psize)
                {
                    if (MessageBox.Show(fullName + Environment.NewLine + Environment.NewLine + "与列表中:" + Environment.NewLine + Environment.NewLine + tempSheetInfos[i].fileName + Environment.NewLine
                                        + Environment.NewLine + "尺寸相等!" + Environment.NewLine + Environment.NewLine + "是否替换当前列表中:" + Environment.NewLine + Environment.NewLine + tempSheetInfos[i].fileName + "？", "提示",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.No)
                    {
                        var tempinfo = tempSheetInfos[i];
                        listTemps.Items.Remove(tempSheetInfos[i].fileName);
                        tempSheetInfos.Remove(tempinfo);
                    }
                    else
                    {
                        swApp.CloseDoc(swModelDoc.GetPathName());
                        return;
                    }
                }
            }
        }

        // A .slddrw, .drwdot or .prtdot is turned into a .slddrt next to it with the same base
        // name, for example C:\t\A3.drwdot becomes C:\t\A3.slddrt. If that file already exists it
        // is reused as it is, without being rewritten.
        var fileName = fullName;
        if (fullName.ToLower().EndsWith(".slddrw") || fullName.ToLower().EndsWith(".drwdot") ||
            fullName.ToLower().EndsWith(".prtdot"))
        {
            fileName = fullName.Remove(fullName.LastIndexOf('.')) + ".slddrt";
            if (!File.Exists(fileName))
            {
                if (!swSheet.SaveFormat(fileName))
                {
                    StringOperate.Alert("转存【" + fullName + "】为.slddrt格式的时出错，请手动另存成.slddrt格式的模板，然后再试！");
                    swApp.CloseDoc(swModelDoc.GetPathName());
                    return;
                }
            }
        }

        // Only .slddrt paths are listed, so every drawing entry in listTemps names a sheet-format
        // file. The sheet info uses that path as fileName, which is how deletions find it again.
        if (fileName.ToLower().EndsWith(".slddrt"))
        {
            listTemps.Items.Add(fileName);
            var info = new OneSheetInfo(fileName, size);
            tempSheetInfos.Add(info);
        }

        swApp.CloseDoc(swModelDoc.GetPathName());
    }

    /// <summary>
    /// Captures a part's properties into the shared lists and closes the part. It returns false
    /// without reading anything when the part has more than one configuration and the skip option
    /// is checked. On both paths the document is closed, so the caller must not use swModel
    /// afterwards.
    /// </summary>
    private bool AddOnePartProperty(ModelDoc2 swModel)
    {
        if (((string[])swModel.GetConfigurationNames()).Length > 1 && chbSkipCofPrt.Checked)
        {
            swApp.CloseDoc(swModel.GetTitle());
            return false;
        }
        // An empty configuration name selects the file-level property manager. Each name is read
        // for its type, raw value and resolved value.
        var swCustPropMgr = swModel.Extension.get_CustomPropertyManager("");
        var nms = (string[])swCustPropMgr.GetNames();
        if (nms != null)
        {
            foreach (var nm in nms)
            {
                var iValOut = swCustPropMgr.GetType2(nm);
                string valOut = "";
                string resValOut = "";
                swCustPropMgr.Get3(nm, false, out valOut, out resValOut);
                var prty = new CustomProperty
                {
                    Path = swModel.GetPathName(),
                    Name = nm,
                    Type = iValOut,
                    Value = valOut,
                    ResolveVal = resValOut
                };
                G_list_CusPrty.Add(prty);
            }
        }

        // Only the active configuration's properties are captured; properties of other
        // configurations are not read.
        var swCofMgr = swModel.ConfigurationManager.ActiveConfiguration.CustomPropertyManager;
        var cofNms = (string[])swCofMgr.GetNames();
        if (cofNms != null)
        {
            foreach (var nm in cofNms)
            {
                var iValOut = swCofMgr.GetType2(nm);
                string valOut = "";
                string resValOut = "";
                swCofMgr.Get3(nm, false, out valOut, out resValOut);
                var prty = new ConfSpecifyProperty
                {
                    Path = swModel.GetPathName(),
                    Name = nm,
                    Type = iValOut,
                    Value = valOut,
                    ResolveVal = resValOut
                };
                G_list_ConfSpecifyPrty.Add(prty);
            }
        }
        swApp.CloseDoc(swModel.GetTitle());

        return true;
    }

    private void btnDelTemps_Click(object sender, EventArgs e)
    {
        // Always takes SelectedItems[0], because removing an item drops it from the selection; the
        // loop ends when the selection is empty. The matching sheet info is removed by file name,
        // so the two collections stay in step.
        if (listTemps.SelectedItems != null)
        {
            while (listTemps.SelectedItems.Count > 0)
            {
                var item = listTemps.SelectedItems[0];
                tempSheetInfos.RemoveAll(info => info.fileName == item.ToString());
                listTemps.Items.Remove(item);
            }
        }
    }

    private void listTemps_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
        {
            btnDelTemps_Click(null, null);
        }
    }

    private void btnClearTemps_Click(object sender, EventArgs e)
    {
        // Clears both collections together, keeping their pairing.
        listTemps.Items.Clear();
        tempSheetInfos = new List<OneSheetInfo>();
    }


    /// <summary>
    /// Existing paths are treated as template files. Anything else is taken as a directory, and
    /// only its top-level files are tried. Unsupported extensions are dropped later by
    /// AddOneDrwTemplate.
    /// </summary>
    private void listTemps_DragDrop(object sender, DragEventArgs e)
    {
        Cursor = Cursors.Default;
        var s = (string[])e.Data.GetData(DataFormats.FileDrop);

        foreach (var path in s)
        {
            if (File.Exists(path))
            {
                judgeTemps(path);
            }
            else
            {
                var dirPath = new DirectoryInfo(path);
                var fileList = dirPath.GetFiles();

                foreach (var file in fileList)
                {
                    judgeTemps(file.FullName);
                }
            }
        }
    }

    private void listTemps_DragEnter(object sender, DragEventArgs e)
    {
        // Accepts the drop only when file paths are being dragged.
        e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.All : DragDropEffects.None;
    }

    /// <summary>
    /// Runs the replacement over every listed file after checks and a warning dialog; Cancel stops
    /// before any file is touched. Files already marked Success are skipped, so pressing the button
    /// again only retries failed or newly added entries.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if (_listSwFile.Count == 0)
        {
            StringOperate.Alert("请添加要处理的文件！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return;
        }
        if (listTemps.Items.Count == 0)
        {
            StringOperate.Alert("没有可供替换的模板！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return;
        }
        if (!judgeFileAndTemp())
        {
            return;
        }

        int partTemplateUsed;
        if (
            MessageBox.Show(
                "替换零件模板会导致装配体配合关系丢失、会改变零件内部ID、多配置零件会丢失配置、会导致对应的工程图出问题！" + Environment.NewLine
                + Environment.NewLine + "建议尽量不要对已经装配和出图的零件来替换零件模板！" + Environment.NewLine + Environment.NewLine + "建议用【批量修改属性】和【批量替换总绘图标准】来代替此工具！"
                + Environment.NewLine + Environment.NewLine, "零件批量替换", MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question) != DialogResult.Cancel)
        {
            foreach (var file in _listSwFile)
            {
                // Reset for every file, so each part uses the first part template in the list
                // afresh.
                partTemplateUsed = 0;
                if (file.Status != SwFileState.Success)
                {
                    switch (file.Type)
                    {
                        case SwFileType.Drw:
                            var warning = -1;
                            var error = -1;
                            // Opened with its model loaded. A drawing that fails to open is marked
                            // Fail, and processing continues with the next file.
                            var swModel = swApp.OpenDoc6(file.FullName, (int)swDocumentTypes_e.swDocDRAWING, (int)swOpenDocOptions_e.swOpenDocOptions_LoadModel, "", ref warning, ref error);
                            if (swModel == null)
                            {
                                file.Status = SwFileState.Fail;
                                file.ErrorText = "文件【" + file.FullName + "】没有打开成功！";
                                continue;
                            }
                            swModel.ShowNamedView2("*全图纸", 0);
                            var swDraw = (DrawingDoc)swModel;
                            var sheetNames = (string[])swDraw.GetSheetNames();
                            var sheetFailed = false;
                            // Each sheet is activated in turn, and its own properties become
                            // sheetInfo. getConfigTemplate may change sheetInfo's scale and size
                            // before SetupSheet5 applies the chosen template to the sheet.
                            foreach (var sheetName in sheetNames)
                            {
                                swDraw.ActivateSheet(sheetName);
                                var swSheet = (Sheet)swDraw.GetCurrentSheet();

                                var sheetSize = (double[])swSheet.GetProperties();
                                var sheetInfo = new OneSheetInfo(sheetName, sheetSize);

                                var templateInfo = getConfigTemplate(ref sheetInfo);
                                if (templateInfo != null)
                                {
                                    var templateIn = templateInfo.templateIn;
                                    // The paper size, scale and size passed here come from the
                                    // sheet's own info, possibly rescaled. Only templateIn and the
                                    // format file come from the chosen template.
                                    swDraw.SetupSheet5(sheetName, sheetInfo.PageSize, templateIn, sheetInfo.scale1, sheetInfo.scale2, sheetInfo.firstAngle, templateInfo.fileName, sheetInfo.dwidth, sheetInfo.dheight, "默认", true);
                                    swModel.ForceRebuild3(false);

                                    if (chbCheckOK.Checked)
                                    {
                                        if (StringOperate.Alert("要保存此替换后的图纸吗？", "提示", MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Question) == DialogResult.Yes)
                                        {
                                            swModel.Save();
                                        }
                                    }
                                    else
                                    {
                                        swModel.Save();
                                    }
                                    // A sheet's success does not undo an earlier sheet's failure.
                                    // The save prompt is asked once per replaced sheet.
                                    if (!sheetFailed)
                                    {
                                        file.Status = SwFileState.Success;
                                    }
                                }
                                else
                                {
                                    sheetFailed = true;
                                    file.Status = SwFileState.Fail;
                                    file.ErrorText = "文件【" + file.FullName + "】没有适合尺寸的模板用来替换！";
                                }
                            }
                            // Closed once all its sheets are processed, whether or not any were
                            // saved.
                            swApp.CloseDoc(swModel.GetPathName());

                            break;

                        case SwFileType.Prt:
                            //替换零件模板
                            var filePath = file.FullName;

                            var warn = -1;
                            var erro = -1;
                            var swPart = swApp.OpenDoc6(filePath, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref warn, ref erro);

                            // A part that cannot be opened is marked as failed with its error text,
                            // as a drawing that cannot be opened is.
                            if (swPart == null)
                            {
                                file.Status = SwFileState.Fail;
                                file.ErrorText = "文件【" + file.FullName + "】没有打开成功！";
                                continue;
                            }
                            // False means the part was skipped as multi-configuration; its status
                            // is left unchanged.
                            if (AddOnePartProperty(swPart))
                            {
                                // Only the first .prtdot in the list is used. After it has been
                                // used, the next item that is not a .prtdot ends the loop, and any
                                // later .prtdot is passed over by the partTemplateUsed check.
                                foreach (var item in listTemps.Items)
                                {
                                    var template = item.ToString();
                                    if (template.IndexOf(".") != -1)
                                    {
                                        if (template.Substring(template.LastIndexOf('.')).ToLower() == ".prtdot" && partTemplateUsed == 0)
                                        {
                                            var newPartDoc = (ModelDoc2)swApp.NewDocument(template, 12, 0.0, 0.0);
                                            // Inserts the original part into the new document and
                                            // copies the captured properties, emptying the shared
                                            // lists.
                                            GetNewProperty(newPartDoc, filePath);

                                            // The pattern is built from the part's file name: for
                                            // C:\a\b.sldprt, Substring gives "\b.sldprt", pattern
                                            // becomes "*\b.sldprt.old*", and removing the first
                                            // two characters leaves "b.sldprt.old*". It is
                                            // searched only in the part's own folder.
                                            var pattern = "*" + filePath.Substring(filePath.LastIndexOf(Path.DirectorySeparatorChar)) + ".old*";
                                            pattern = pattern.Remove(0, 2);
                                            var backups = Directory.GetFiles(filePath.Remove(filePath.LastIndexOf(Path.DirectorySeparatorChar)), pattern);
                                            var count = 0;
                                            var highest = -1;
                                            foreach (var backup in backups)
                                            {
                                                // What follows the last ".old" of each match is read
                                                // as the number. With b.sldprt.old0 and
                                                // b.sldprt.old12 present, highest ends at 12 and the new
                                                // backup is b.sldprt.old13. With no backups, highest
                                                // stays -1 and the first backup is .old0.
                                                var number = backup.Remove(0, backup.LastIndexOf(".old") + 4);

                                                if (backup.EndsWith(".old" + number) && int.TryParse(number, out count))
                                                {
                                                    if (highest < count)
                                                    {
                                                        highest = count;
                                                    }
                                                }
                                            }
                                            count = highest + 1;

                                            // ChangeExtension replaces .sldprt, so C:\a\b.sldprt
                                            // is saved first as C:\a\b.New.SLDPRT.
                                            var newFilePath = Path.ChangeExtension(filePath, "New.SLDPRT");
                                            // A result of 0 is taken as success. The new document
                                            // is closed before the two moves, so the original
                                            // becomes the .old backup and the new file takes its
                                            // name and place.
                                            if (newPartDoc.SaveAs3(newFilePath, 0, 2) == 0)
                                            {
                                                swApp.CloseDoc(newPartDoc.GetTitle());

                                                File.Move(filePath, filePath + ".old" + count);
                                                File.Move(newFilePath, filePath);
                                                file.Status = SwFileState.Success;
                                            }
                                            else
                                            {
                                                swApp.CloseDoc(newPartDoc.GetTitle());
                                                file.Status = SwFileState.Fail;
                                                file.ErrorText = "文件【" + filePath + "】替换失败！";
                                            }
                                            partTemplateUsed = 1;
                                        }
                                        else
                                        {
                                            if (partTemplateUsed != 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                    }
                    // Refreshes the grid after each file so its status shows while the loop runs.
                    dataGridView.Refresh();
                }
            }
            // Counts failures over the whole list, including ones left from earlier runs of the
            // same list.
            if (_listSwFile.Count(file => file.Status == SwFileState.Fail) == 0)
            {
                MessageBox.Show("替换成功");
            }
            else
            {
                var error = "";
                foreach (var file in _listSwFile)
                {
                    if (file.Status == SwFileState.Fail)
                    {
                        error += file.ErrorText + "\r\n";
                    }
                }
                MessageBox.Show(error, "错误信息");
            }
        }
    }

    /// <summary>
    /// Picks the template for a drawing sheet. In same-size mode it returns the first template
    /// whose PageSize equals the sheet's, or null, which the caller records as a failure. Otherwise
    /// it always returns the first template and rescales the sheet to it. With a template 0.42 by
    /// 0.297 and a sheet 0.594 by 0.42, both ratios are about 0.707, the factor rounds to 0.71, and
    /// a scale1 of 2 becomes 1.42. The sheet's width and height are then set to the template's.
    /// </summary>
    private OneSheetInfo getConfigTemplate(ref OneSheetInfo currInfo)
    {
        if (chbSameSize.Checked)
        {
            foreach (var sheetinfo in tempSheetInfos)
            {
                if (currInfo.PageSize == sheetinfo.PageSize)
                {
                    return sheetinfo;
                }
            }
            return null;
        }
        var tsi = tempSheetInfos[0];
        var scx = tsi.dwidth / currInfo.dwidth;
        var scy = tsi.dheight / currInfo.dheight;
        var sc = Math.Round(Math.Min(scx, scy), 2);
        currInfo.scale1 = currInfo.scale1 * sc;
        currInfo.dwidth = tsi.dwidth;
        currInfo.dheight = tsi.dheight;
        return tsi;
    }

    /// <summary>
    /// Fills a freshly created part from the original file. The original is inserted as a derived
    /// part, any broken derived-part folder features are deleted, and the captured properties are
    /// copied back.
    /// </summary>
    private void GetNewProperty(ModelDoc2 newPartDoc, string P_str_FilePath)
    {
        var swpart = (PartDoc)newPartDoc;
        var extMan = newPartDoc.Extension;
        swpart.InsertPart2(P_str_FilePath, 515);
        var feature = (Feature)newPartDoc.FirstFeature();
        while (feature != null)
        {
            // The next feature is fetched before any delete, so the walk can continue after the
            // current feature is removed.
            var nextFeature = (Feature)feature.GetNextFeature();
            string featuresName = feature.GetTypeName2();
            string strName = feature.Name;
            if (featuresName == "BrokenDerivedPartFolder")
            {
                //*****删除新零件中的损坏外部复制的特征*****//
                extMan.SelectByID2(strName, "FTRFOLDER", 0.0, 0.0, 0.0, false, 0, null, 0);
                newPartDoc.EditDelete();
            }
            feature = nextFeature;
        }
        //*********复制自定义特性*************//
        if (chbCpyCus.Checked)
        {
            var swPropMgr = extMan.get_CustomPropertyManager("");
            for (var i = 0; i < G_list_CusPrty.Count; i++)
            {
                var old_CusPrty = G_list_CusPrty[i];
                var sName = old_CusPrty.Name;
                var swType = old_CusPrty.Type;
                var sVal = old_CusPrty.Value;

                // Any result other than 1 falls back to Set, which writes the value onto the
                // property of that name.
                if (swPropMgr.Add2(sName, swType, sVal) != 1)
                {
                    swPropMgr.Set(sName, sVal);
                }
            }
        }
        //********复制配置特定属性**********//
        if (chbCpyConf.Checked)
        {
            var swAcConfPropMgr = newPartDoc.ConfigurationManager.ActiveConfiguration.CustomPropertyManager;
            for (var i = 0; i < G_list_ConfSpecifyPrty.Count; i++)
            {
                var old_ConfSpecifyPrty = G_list_ConfSpecifyPrty[i];
                var sName = old_ConfSpecifyPrty.Name;
                int swType = old_ConfSpecifyPrty.Type;
                var sVal = old_ConfSpecifyPrty.Value;
                if (swAcConfPropMgr.Add2(sName, swType, sVal) != 1)
                {
                    swAcConfPropMgr.Set(sName, sVal);
                }
            }
        }
        // Cleared even when copying is turned off, so one part's properties never carry over into
        // the next part.
        G_list_CusPrty.Clear();
        G_list_ConfSpecifyPrty.Clear();
    }

    /// <summary>
    /// Refuses to start unless templates and files match in both directions. For example, drawings
    /// with only a .prtdot in the template list fail the second check, and parts plus a drawing
    /// template with no .prtdot fail the first. The checks run in order, and only the first failing
    /// one is reported.
    /// </summary>
    private bool judgeFileAndTemp()
    {
        var havePrt = false;
        var haveDrw = false;
        var selectPrt = false;
        var selectDrw = false;
        for (var i = 0; i < listTemps.Items.Count; i++)
        {
            var tempName = listTemps.Items[i].ToString().ToLower();
            tempName = tempName.Substring(tempName.LastIndexOf('.'));
            if (tempName == ".slddrt" || tempName == ".drwdot" || tempName == ".slddrw")
            {
                haveDrw = true;
            }
            if (tempName == ".prtdot")
            {
                havePrt = true;
            }
        }
        foreach (var file in _listSwFile)
        {
            switch (file.Type)
            {
                case SwFileType.Drw:
                    selectDrw = true;
                    break;

                case SwFileType.Prt:
                    selectPrt = true;
                    break;
                default:
                    break;
            }
        }

        if (selectPrt && !havePrt)
        {
            MessageBox.Show("已选择替换零件文件！" + Environment.NewLine + Environment.NewLine + "请至少选择一个零件模板", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
        if (selectDrw && !haveDrw)
        {
            MessageBox.Show("已选择替换图纸文件!" + Environment.NewLine + Environment.NewLine + "请至少选择一个图纸模板", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
        if (havePrt && !selectPrt)
        {
            MessageBox.Show("已选择零件模板!" + Environment.NewLine + Environment.NewLine + "请至少选择一个零件替换文件", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
        if (haveDrw && !selectDrw)
        {
            MessageBox.Show("已选择图纸模板!" + Environment.NewLine + Environment.NewLine + "请至少选择一个图纸替换文件", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        return true;
    }

    /// <summary>
    /// On right-click, the item under the cursor is selected and the context menu is shown by hand.
    /// IndexFromPoint gives -1 on empty space, which the &gt;= -1 test lets through, so the menu
    /// still opens there and the selection is cleared.
    /// </summary>
    private void listTemps_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            var index = listTemps.IndexFromPoint(new Point(e.X, e.Y));
            listTemps.ContextMenuStrip = null;
            if (index >= -1 && index < listTemps.Items.Count)
            {
                listTemps.SelectedIndex = index;
                contextMenuStrip3.Show(listTemps, new Point(e.X, e.Y));
            }
        }
        listTemps.Refresh();
    }

    private void btnHelp_Click(object sender, EventArgs e)
    {
        // Opens the first PDF found anywhere under the application folder. The using block only
        // disposes the returned Process object, and a null result is allowed there.
        var filepath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        try
        {
            if (Directory.Exists(filepath))
            {
                var file = Directory.GetFiles(filepath, "*.pdf", SearchOption.AllDirectories);
                if (file.Length != 0)
                {
                    using (System.Diagnostics.Process.Start(file[0]))
                    {
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "错误");
        }
    }

    /// <summary>
    /// Also wired to the context menu's select-template item. Unlike btnSelNewPath_Click, the
    /// filter also offers .slddrw files, and the folder is cut at Path.DirectorySeparatorChar.
    /// </summary>
    private void 添加模板ToolStripMenuItem_Click(object sender, EventArgs e)
    {
        var ofDialog = new OpenFileDialog();
        ofDialog.Multiselect = true;
        ofDialog.Title = "请选择工程图/零件模板文件".Big5Convert();
        ofDialog.Filter = "图纸格式(*.slddrt)|*.slddrt|图纸模板(*.drwdot)|*.drwdot|图纸文件(*.slddrw)|*.slddrw|零件模板(*.prtdot)|*.prtdot|All files (*.*)|*.*";
        try
        {
            ofDialog.InitialDirectory = Properties.Settings.Default.AutoCV_selMFiles;
        }
        catch { }
        if (ofDialog.ShowDialog() == DialogResult.OK)
        {
            btnOK.Enabled = true;
            foreach (var tem in ofDialog.FileNames)
            {
                judgeTemps(tem);
            }
            Properties.Settings.Default.AutoCV_selMFiles = ofDialog.FileName.Remove(ofDialog.FileName.LastIndexOf(Path.DirectorySeparatorChar));
            Properties.Settings.Default.Save();
        }
    }

    private void dataGridView_DragDrop(object sender, DragEventArgs e)
    {
        // Ignores drops that carry no file paths. Accepted paths go through AddSwFile, so
        // extension and duplicate filtering still apply.
        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            return;
        }
        var fileList = e.Data.GetData(DataFormats.FileDrop) as string[];
        if (fileList != null)
        {
            AddSwFile(fileList);
        }
    }

    private void dataGridView_DragEnter(object sender, DragEventArgs e)
    {
        // Shows the link cursor only for file drags.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effect = DragDropEffects.Link;
        }
        else
        {
            e.Effect = DragDropEffects.None;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Disposes the designer's component container, which holds the context menu, before the
        // base form.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and lays out the designer controls and wires each handler. The grid's two columns
    /// read the Name and State properties of each file entry.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceTemplate));
        btnOK = new Button();
        chbCheckOK = new CheckBox();
        chbSameSize = new CheckBox();
        groupBox2 = new GroupBox();
        listTemps = new ListBox();
        menuStrip1 = new MenuStrip();
        btnSelFile = new ToolStripMenuItem();
        btnSelFolder = new ToolStripMenuItem();
        btnDelFile = new ToolStripMenuItem();
        btnClearFile = new ToolStripMenuItem();
        toolStripMenuItem1 = new ToolStripMenuItem();
        btnPDF_Click = new ToolStripMenuItem();
        添加模板ToolStripMenuItem = new ToolStripMenuItem();
        groupBox3 = new GroupBox();
        groupBox4 = new GroupBox();
        chbSkipCofPrt = new CheckBox();
        chbCpyConf = new CheckBox();
        chbCpyCus = new CheckBox();
        checkBox1 = new CheckBox();
        contextMenuStrip3 = new ContextMenuStrip(components);
        选择模板ToolStripMenuItem = new ToolStripMenuItem();
        删除模板ToolStripMenuItem = new ToolStripMenuItem();
        清空模板ToolStripMenuItem = new ToolStripMenuItem();
        dataGridView = new DataGridView();
        FullName = new DataGridViewTextBoxColumn();
        State = new DataGridViewTextBoxColumn();
        groupBox2.SuspendLayout();
        menuStrip1.SuspendLayout();
        groupBox3.SuspendLayout();
        groupBox4.SuspendLayout();
        contextMenuStrip3.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)dataGridView).BeginInit();
        SuspendLayout();
        // 
        // btnOK
        // 
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
        btnOK.ImageAlign = ContentAlignment.MiddleLeft;
        btnOK.Location = new Point(486, 477);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(89, 23);
        btnOK.TabIndex = 5;
        btnOK.Text = "开始";
        btnOK.UseVisualStyleBackColor = true;
        btnOK.Click += new EventHandler(btnOK_Click);
        // 
        // chbCheckOK
        // 
        chbCheckOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        chbCheckOK.AutoSize = true;
        chbCheckOK.Checked = true;
        chbCheckOK.CheckState = CheckState.Checked;
        chbCheckOK.Location = new Point(21, 56);
        chbCheckOK.Name = "chbCheckOK";
        chbCheckOK.Size = new Size(84, 16);
        chbCheckOK.TabIndex = 8;
        chbCheckOK.Text = "保存前询问";
        chbCheckOK.UseVisualStyleBackColor = true;
        // 
        // chbSameSize
        // 
        chbSameSize.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        chbSameSize.AutoSize = true;
        chbSameSize.Checked = true;
        chbSameSize.CheckState = CheckState.Checked;
        chbSameSize.Location = new Point(21, 21);
        chbSameSize.Name = "chbSameSize";
        chbSameSize.Size = new Size(144, 16);
        chbSameSize.TabIndex = 7;
        chbSameSize.Text = "图纸尺寸相等时才替换";
        chbSameSize.UseVisualStyleBackColor = true;
        // 
        // groupBox2
        // 
        groupBox2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        groupBox2.Controls.Add(listTemps);
        groupBox2.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
        groupBox2.Location = new Point(7, 274);
        groupBox2.Name = "groupBox2";
        groupBox2.Size = new Size(576, 171);
        groupBox2.TabIndex = 18;
        groupBox2.TabStop = false;
        groupBox2.Text = "选择用来替换的模板（图纸模板可选多个，自动替换尺寸匹配模板）";
        // 
        // listTemps
        // 
        listTemps.AllowDrop = true;
        listTemps.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        listTemps.FormattingEnabled = true;
        listTemps.ItemHeight = 17;
        listTemps.Location = new Point(6, 22);
        listTemps.Name = "listTemps";
        listTemps.SelectionMode = SelectionMode.MultiExtended;
        listTemps.Size = new Size(564, 123);
        listTemps.TabIndex = 4;
        listTemps.DragDrop += new DragEventHandler(listTemps_DragDrop);
        listTemps.DragEnter += new DragEventHandler(listTemps_DragEnter);
        listTemps.KeyDown += new KeyEventHandler(listTemps_KeyDown);
        listTemps.MouseUp += new MouseEventHandler(listTemps_MouseUp);
        // 
        // menuStrip1
        // 
        menuStrip1.Dock = DockStyle.None;
        menuStrip1.ImageScalingSize = new Size(20, 20);
        menuStrip1.Items.AddRange(new ToolStripItem[] { btnSelFile, btnSelFolder, btnDelFile, btnClearFile, toolStripMenuItem1, btnPDF_Click, 添加模板ToolStripMenuItem });
        menuStrip1.Location = new Point(5, 0);
        menuStrip1.Name = "menuStrip1";
        menuStrip1.Size = new Size(546, 28);
        menuStrip1.TabIndex = 66;
        menuStrip1.Text = "menuStrip1";
        // 
        // btnSelFile
        // 
        btnSelFile.DoubleClickEnabled = true;
        btnSelFile.Image = (System.Drawing.Image)resources.GetObject("btnSelFile.Image");
        btnSelFile.Name = "btnSelFile";
        btnSelFile.Size = new Size(88, 24);
        btnSelFile.Text = "添加文件";
        btnSelFile.Click += new EventHandler(btnSelFile_Click);
        // 
        // btnSelFolder
        // 
        btnSelFolder.Image = (System.Drawing.Image)resources.GetObject("btnSelFolder.Image");
        btnSelFolder.Name = "btnSelFolder";
        btnSelFolder.Size = new Size(88, 24);
        btnSelFolder.Text = "添加目录";
        btnSelFolder.Click += new EventHandler(btnSelFolder_Click);
        // 
        // btnDelFile
        // 
        btnDelFile.Image = (System.Drawing.Image)resources.GetObject("btnDelFile.Image");
        btnDelFile.Name = "btnDelFile";
        btnDelFile.Size = new Size(76, 24);
        btnDelFile.Text = "删除项";
        btnDelFile.Click += new EventHandler(btnDelFile_Click);
        // 
        // btnClearFile
        // 
        btnClearFile.Image = (System.Drawing.Image)resources.GetObject("btnClearFile.Image");
        btnClearFile.Name = "btnClearFile";
        btnClearFile.Size = new Size(76, 24);
        btnClearFile.Text = "清空项";
        btnClearFile.Click += new EventHandler(btnClearFile_Click);
        // 
        // toolStripMenuItem1
        // 
        toolStripMenuItem1.Name = "toolStripMenuItem1";
        toolStripMenuItem1.Size = new Size(12, 24);
        // 
        // btnPDF_Click
        // 
        btnPDF_Click.Image = (System.Drawing.Image)resources.GetObject("btnPDF_Click.Image");
        btnPDF_Click.Name = "btnPDF_Click";
        btnPDF_Click.Size = new Size(110, 24);
        btnPDF_Click.Text = "PDF帮助文档";
        btnPDF_Click.Click += new EventHandler(btnHelp_Click);
        // 
        // 添加模板ToolStripMenuItem
        // 
        添加模板ToolStripMenuItem.Image = (System.Drawing.Image)resources.GetObject("添加模板ToolStripMenuItem.Image");
        添加模板ToolStripMenuItem.Name = "添加模板ToolStripMenuItem";
        添加模板ToolStripMenuItem.Size = new Size(88, 24);
        添加模板ToolStripMenuItem.Text = "添加模板";
        添加模板ToolStripMenuItem.Click += new EventHandler(添加模板ToolStripMenuItem_Click);
        // 
        // groupBox3
        // 
        groupBox3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        groupBox3.Controls.Add(chbSameSize);
        groupBox3.Controls.Add(chbCheckOK);
        groupBox3.Location = new Point(6, 451);
        groupBox3.Name = "groupBox3";
        groupBox3.Size = new Size(195, 88);
        groupBox3.TabIndex = 67;
        groupBox3.TabStop = false;
        groupBox3.Text = "图纸模板替换选项";
        // 
        // groupBox4
        // 
        groupBox4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        groupBox4.Controls.Add(chbSkipCofPrt);
        groupBox4.Controls.Add(chbCpyConf);
        groupBox4.Controls.Add(chbCpyCus);
        groupBox4.Controls.Add(checkBox1);
        groupBox4.Location = new Point(207, 451);
        groupBox4.Name = "groupBox4";
        groupBox4.Size = new Size(273, 88);
        groupBox4.TabIndex = 68;
        groupBox4.TabStop = false;
        groupBox4.Text = "零件模板替换选项";
        // 
        // chbSkipCofPrt
        // 
        chbSkipCofPrt.AutoSize = true;
        chbSkipCofPrt.Checked = true;
        chbSkipCofPrt.CheckState = CheckState.Checked;
        chbSkipCofPrt.Location = new Point(153, 20);
        chbSkipCofPrt.Name = "chbSkipCofPrt";
        chbSkipCofPrt.Size = new Size(108, 16);
        chbSkipCofPrt.TabIndex = 2;
        chbSkipCofPrt.Text = "跳过多配置零件";
        chbSkipCofPrt.UseVisualStyleBackColor = true;
        // 
        // chbCpyConf
        // 
        chbCpyConf.AutoSize = true;
        chbCpyConf.Checked = true;
        chbCpyConf.CheckState = CheckState.Checked;
        chbCpyConf.Location = new Point(28, 56);
        chbCpyConf.Name = "chbCpyConf";
        chbCpyConf.Size = new Size(120, 16);
        chbCpyConf.TabIndex = 1;
        chbCpyConf.Text = "复制配置特定属性";
        chbCpyConf.UseVisualStyleBackColor = true;
        // 
        // chbCpyCus
        // 
        chbCpyCus.AutoSize = true;
        chbCpyCus.Checked = true;
        chbCpyCus.CheckState = CheckState.Checked;
        chbCpyCus.Location = new Point(28, 21);
        chbCpyCus.Name = "chbCpyCus";
        chbCpyCus.Size = new Size(108, 16);
        chbCpyCus.TabIndex = 0;
        chbCpyCus.Text = "复制自定义属性";
        chbCpyCus.UseVisualStyleBackColor = true;
        // 
        // checkBox1
        // 
        checkBox1.AutoSize = true;
        checkBox1.Checked = true;
        checkBox1.CheckState = CheckState.Checked;
        checkBox1.Location = new Point(28, 21);
        checkBox1.Name = "checkBox1";
        checkBox1.Size = new Size(108, 16);
        checkBox1.TabIndex = 0;
        checkBox1.Text = "复制自定义属性";
        checkBox1.UseVisualStyleBackColor = true;
        // 
        // contextMenuStrip3
        // 
        contextMenuStrip3.ImageScalingSize = new Size(20, 20);
        contextMenuStrip3.Items.AddRange(new ToolStripItem[] { 选择模板ToolStripMenuItem, 删除模板ToolStripMenuItem, 清空模板ToolStripMenuItem });
        contextMenuStrip3.Name = "contextMenuStrip3";
        contextMenuStrip3.Size = new Size(125, 70);
        // 
        // 选择模板ToolStripMenuItem
        // 
        选择模板ToolStripMenuItem.Name = "选择模板ToolStripMenuItem";
        选择模板ToolStripMenuItem.Size = new Size(124, 22);
        选择模板ToolStripMenuItem.Text = "选择模板";
        选择模板ToolStripMenuItem.Click += new EventHandler(添加模板ToolStripMenuItem_Click);
        // 
        // 删除模板ToolStripMenuItem
        // 
        删除模板ToolStripMenuItem.Name = "删除模板ToolStripMenuItem";
        删除模板ToolStripMenuItem.Size = new Size(124, 22);
        删除模板ToolStripMenuItem.Text = "删除模板";
        删除模板ToolStripMenuItem.Click += new EventHandler(btnDelTemps_Click);
        // 
        // 清空模板ToolStripMenuItem
        // 
        清空模板ToolStripMenuItem.Name = "清空模板ToolStripMenuItem";
        清空模板ToolStripMenuItem.Size = new Size(124, 22);
        清空模板ToolStripMenuItem.Text = "清空模板";
        清空模板ToolStripMenuItem.Click += new EventHandler(btnClearTemps_Click);
        // 
        // dataGridView
        // 
        dataGridView.AllowDrop = true;
        dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        dataGridView.BackgroundColor = SystemColors.ButtonHighlight;
        dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dataGridView.Columns.AddRange(new DataGridViewColumn[] { FullName, State });
        dataGridView.Location = new Point(13, 31);
        dataGridView.Name = "dataGridView";
        dataGridView.RowHeadersVisible = false;
        dataGridView.RowTemplate.Height = 23;
        dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dataGridView.Size = new Size(562, 237);
        dataGridView.TabIndex = 69;
        dataGridView.DragDrop += new DragEventHandler(dataGridView_DragDrop);
        dataGridView.DragEnter += new DragEventHandler(dataGridView_DragEnter);
        dataGridView.KeyDown += new KeyEventHandler(dataGridView_KeyDown);
        // 
        // FullName
        // 
        FullName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        FullName.DataPropertyName = "Name";
        FullName.FillWeight = 164.2218F;
        FullName.HeaderText = "文件名称";
        FullName.Name = "FullName";
        // 
        // State
        // 
        State.DataPropertyName = "State";
        State.FillWeight = 35.77818F;
        State.HeaderText = "状态";
        State.Name = "State";
        // 
        // ReplaceTemplate
        // 
        AllowDrop = true;
        AutoScaleMode = AutoScaleMode.None;
        ClientSize = new Size(587, 540);
        Controls.Add(dataGridView);
        Controls.Add(groupBox4);
        Controls.Add(groupBox3);
        Controls.Add(groupBox2);
        Controls.Add(btnOK);
        Controls.Add(menuStrip1);
        KeyPreview = true;
        MainMenuStrip = menuStrip1;
        Name = "ReplaceTemplate";
        StartPosition = FormStartPosition.CenterScreen;
        Tag = "4";
        Text = "批量替换图纸/零件模板";
        Load += new EventHandler(ReplaceTemplate_Load);
        groupBox2.ResumeLayout(false);
        menuStrip1.ResumeLayout(false);
        menuStrip1.PerformLayout();
        groupBox3.ResumeLayout(false);
        groupBox3.PerformLayout();
        groupBox4.ResumeLayout(false);
        groupBox4.PerformLayout();
        contextMenuStrip3.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)dataGridView).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// 图纸尺寸等信息
    /// </summary>
    internal class OneSheetInfo
    {
        /// <summary>
        /// Template path for template entries, or the sheet name for sheets of the drawing being
        /// processed.
        /// </summary>
        internal string fileName = "";
        /// <summary>
        /// Stays -1 only if the constructor never runs; the constructor always overwrites it.
        /// </summary>
        internal int PageSize = -1;
        internal int templateIn = -1;
        internal double scale1, scale2;
        internal bool firstAngle;
        internal double dwidth, dheight;

        /// <summary>
        /// 获取图纸尺寸信息集合数组
        /// </summary>
        /// <param name="fullName">模板或图纸的完整路径名称</param>
        /// <param name="P_dbl_Arr">Sheet.GetProperties方法返回的数组</param>
        internal OneSheetInfo(string fullName, double[] P_dbl_Arr)
        {
            fileName = fullName;
            // Array order as read here: paper-size code, template code, two scale values,
            // first-angle flag, width and height. The two codes are rounded to int, and any
            // nonzero flag reads as true.
            PageSize = Convert.ToInt32(P_dbl_Arr[0]);
            templateIn = Convert.ToInt32(P_dbl_Arr[1]);
            scale1 = P_dbl_Arr[2];
            scale2 = P_dbl_Arr[3];
            firstAngle = Convert.ToBoolean(P_dbl_Arr[4]);
            dwidth = P_dbl_Arr[5];
            dheight = P_dbl_Arr[6];

            // Checks the size pairs from largest to smallest, allowing 63 either side; the first
            // match wins and the rest are skipped. The 8 and 6 branches allow extra width above
            // the nominal size, 444 and 320. The 7 branch swaps the roles so that a tall sheet
            // matches. For example, 600 by 425 fails the first two pairs and matches the third, so
            // PageSize becomes 9. A size that matches no pair keeps code 12.
            if (PageSize == 12)//如果是自定义尺寸，判断是否能归纳成A0-A4标准图幅
            {
                var tolerance = 63.0;
                if (dwidth > 1189 - tolerance && dwidth < 1189 + tolerance && dheight > 841 - tolerance && dheight < 841 + tolerance)
                {
                    PageSize = 11;
                }
                else
                {
                    if (dwidth > 841 - tolerance && dwidth < 841 + tolerance && dheight > 594 - tolerance && dheight < 594 + tolerance)
                    {
                        PageSize = 10;
                    }
                    else
                    {
                        if (dwidth > 594 - tolerance && dwidth < 594 + tolerance && dheight > 420 - tolerance && dheight < 420 + tolerance)
                        {
                            PageSize = 9;
                        }
                        else
                        {
                            if (dwidth > 420 - tolerance && dwidth < 444 + tolerance && dheight > 297 - tolerance && dheight < 297 + tolerance)
                            {
                                PageSize = 8;
                            }
                            else
                            {
                                if (dwidth > 297 - tolerance && dwidth < 320 + tolerance && dheight > 210 - tolerance && dheight < 210 + tolerance)
                                {
                                    PageSize = 6;
                                }
                                else
                                {
                                    if (dheight > 297 - tolerance && dheight < 320 + tolerance && dwidth > 210 - tolerance && dwidth < 210 + tolerance)
                                    {
                                        PageSize = 7;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

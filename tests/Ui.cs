using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the shown form as a user does: its controls' events, and the message boxes and Mono's
/// file and folder dialogs answered by a timer that ticks inside their modal loops. Works in a
/// temporary folder of stand-in documents.
/// </summary>
internal sealed class Ui : IDisposable
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    internal readonly ReplaceTemplate Form;
    internal readonly List<string> Said = new List<string>();
    internal readonly string Dir = Path.Combine(Path.GetTempPath(), "rt" + Guid.NewGuid().ToString("N"));

    internal Ui()
    {
        Directory.CreateDirectory(Dir);
        // Mono's file dialog falls back on the desktop folder and stops when there is none.
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        Form = new ReplaceTemplate();
        Form.Show();
        Application.DoEvents();
    }

    internal static object Field(object owner, string name)
    {
        for (var type = owner.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, Members);
            if (field != null)
            {
                return field.GetValue(owner);
            }
        }
        throw new MissingFieldException(owner.GetType().Name, name);
    }

    internal T Get<T>(string name)
    {
        return (T)Field(Form, name);
    }

    internal static object Call(object target, string method, params object[] args)
    {
        try
        {
            return target.GetType().GetMethod(method, Members).Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    /// <summary>Raises an event of one of the form's controls, as the control itself does.</summary>
    internal void Raise(string control, string onEvent, EventArgs e)
    {
        Call(Get<Control>(control), onEvent, e);
    }

    internal void Click(string item)
    {
        Get<ToolStripItem>(item).PerformClick();
    }

    /// <summary>Drags the paths onto a control and drops them there; gives the effect DragEnter offered.</summary>
    internal DragDropEffects Drop(string control, params string[] paths)
    {
        var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        Raise(control, "OnDragEnter", e);
        Raise(control, "OnDragDrop", e);
        return e.Effect;
    }

    /// <summary>Presses 开始, answering the boxes that open with the replies.</summary>
    internal void Start(params object[] replies)
    {
        Do(() => Get<Button>("btnOK").PerformClick(), replies);
    }

    internal string Write(string name, params string[] records)
    {
        var path = Path.Combine(Dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, records);
        return path;
    }

    internal string[] Read(string name)
    {
        return File.ReadAllLines(Path.Combine(Dir, name));
    }

    /// <summary>The grid's rows as the user reads them, "Name:State".</summary>
    internal string[] Rows
    {
        get
        {
            return Get<DataGridView>("dataGridView").Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells[0].FormattedValue + ":" + r.Cells[1].FormattedValue).ToArray();
        }
    }

    internal string[] Templates
    {
        get { return Get<ListBox>("listTemps").Items.Cast<object>().Select(i => Path.GetFileName(i.ToString())).ToArray(); }
    }

    /// <summary>
    /// Does act; each box or dialog that opens meanwhile takes the next reply: a DialogResult for a
    /// message box (else OK), the paths to open for a file dialog (else Cancel), and a folder
    /// dialog is confirmed as it opens.
    /// </summary>
    internal void Do(Action act, params object[] replies)
    {
        var queue = new Queue<object>(replies);
        var answered = new HashSet<Form>();
        using (var timer = new Timer { Interval = 30 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Visible && answered.Add(f)).ToList())
                {
                    Answer(box, queue);
                }
            };
            timer.Start();
            act();
        }
        Assert.Empty(queue);
    }

    private void Answer(Form box, Queue<object> queue)
    {
        if (box.GetType().Name == "MessageBoxForm")
        {
            Said.Add((string)Field(box, "msgbox_text"));
            box.DialogResult = queue.Count > 0 && queue.Peek() is DialogResult ? (DialogResult)queue.Dequeue() : DialogResult.OK;
            return;
        }
        var dialog = Field(box, "owner");
        var button = dialog is FileDialog ? "cancelButton" : "okButton";
        if (dialog is FileDialog && queue.Count > 0 && queue.Peek() is string[])
        {
            var names = (string[])queue.Dequeue();
            ((ComboBox)Field(dialog, "fileNameComboBox")).Text = string.Join(" ", names.Select(n => "\"" + n + "\""));
            button = "openSaveButton";
        }
        // Clicked once this tick is over, so that a box the click opens is answered by the next.
        box.BeginInvoke((Action)((Button)Field(dialog, button)).PerformClick);
    }

    public void Dispose()
    {
        Form.Close();
        Form.Dispose();
        Directory.Delete(Dir, true);
    }
}
